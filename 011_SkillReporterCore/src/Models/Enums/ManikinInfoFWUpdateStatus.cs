/*
 * Firmware update status with explicit values, from None at 0 to Outdated at 3.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum ManikinInfoFWUpdateStatus
    {
        None = 0,
        Updated = 1,
        Available = 2,
        Outdated = 3
    }
}
