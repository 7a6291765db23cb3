/*
 * Returns the chosen AED scenario and an optional CPR cycle duration. A null Duration means no
 * duration was given, and both values are fixed at construction.
 */
using SkillReporter.Core.Models.Devices.Aed;

namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class ScenarioConfigResult : IResult
    {
        public AedScenarioType Scenario { get; }

        public CPRCycleDuration? Duration { get; }

        public ScenarioConfigResult(AedScenarioType scenarioType, CPRCycleDuration? duration)
        {
            Scenario = scenarioType;
            Duration = duration;
        }
    }
}
