/*
 * Transport for devices, BLE or USB, which manikin service methods take per call.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum ConnectionDeviceType
    {
        Ble,
        Usb
    }
}
