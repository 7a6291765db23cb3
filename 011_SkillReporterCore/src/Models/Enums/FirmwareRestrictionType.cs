/*
 * Firmware restriction levels, None 0 to Restricted 2, passed to ShowFirmwareUpdateInfoAsync.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum FirmwareRestrictionType
    {
        None,
        Limited,
        Restricted
    }
}
