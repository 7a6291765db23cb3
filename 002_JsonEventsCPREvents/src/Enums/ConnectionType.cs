/*
 * Connection kinds with explicit values. Unknown is 0, which is the default for an unset field.
 */
namespace JsonEvents.CPREvents.Enums
{
    public enum ConnectionType
    {
        Unknown = 0,
        USB = 1,
        BLE = 2,
        WIFI = 3,
        ETHERNET = 4,
    }
}
