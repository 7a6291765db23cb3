/*
 * Firmware families a device can report, with Unknown as the zero default.
 */
namespace SkillReporter.Core.Models.Devices
{
    public enum DeviceFirmwareType
    {
        Unknown,
        Resusci,
        Little,
        Aed
    }    
}
