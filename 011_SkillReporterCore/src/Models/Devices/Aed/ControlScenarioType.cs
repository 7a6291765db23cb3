/*
 * Commands that control an AED scenario: end, pause, resume, or prepare a new one.
 */
namespace SkillReporter.Core.Models.Devices.Aed
{
    public enum ControlScenarioType
    {
        End,
        Pause,
        Resume,
        PrepareNew
    }
}
