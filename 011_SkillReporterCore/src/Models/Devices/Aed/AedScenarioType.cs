/*
 * AED scenarios numbered 1 to 6, so the default value 0 names no member.
 */
namespace SkillReporter.Core.Models.Devices.Aed
{
    public enum AedScenarioType
    {
        Scenario01 = 1,
        Scenario02,
        Scenario03,
        Scenario04,
        Scenario05,
        Scenario06
    }
}
