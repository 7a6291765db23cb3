/*
 * Carries two training sessions to the compare screen, in the order NavigateCompareAsync received
 * them. Both are stored unchecked and are read-only afterwards.
 */
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class CompareParameter : IParameter
    {
        public TraningSessionDataModel FirstSession { get; }

        public TraningSessionDataModel SecondSession { get; }

        public CompareParameter(TraningSessionDataModel firstSession, TraningSessionDataModel secondSession)
        {
            FirstSession = firstSession;
            SecondSession = secondSession;
        }
    }
}
