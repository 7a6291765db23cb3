/*
 * Connection lifecycle states of a device; None is 0, so an unset state reads as None.
 */
namespace SkillReporter.Core.Models.Devices
{
    public enum DeviceState
    {
        None,
        Available,
        Connecting,
        WaitConnection,
        Connected,
        Failed,
        Disconnecting,
        NeedAuthorization,
        Disable,
        Disappeared,
        NeedUpdatingFirmware
    }
}
