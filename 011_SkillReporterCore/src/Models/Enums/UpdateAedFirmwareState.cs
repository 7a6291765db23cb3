/*
 * Stages of an AED firmware update, ending in Done or Failed.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum UpdateAedFirmwareState
    {

        Start,
        Updating,
        Done,
        Failed
    }
}
