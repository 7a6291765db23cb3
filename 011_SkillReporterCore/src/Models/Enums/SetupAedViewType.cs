/*
 * Screens of the AED setup flow, from TurnOn at 0 through Success.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum SetupAedViewType
    {
        TurnOn,
        Connection,
        UpdateFirmware,
        Rename,
        Language,
        PlaySound,
        Success
    }
}
