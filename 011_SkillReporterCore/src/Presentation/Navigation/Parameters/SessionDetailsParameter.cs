/*
 * Built by NavigateSessionDetailsAsync from the session, the title of the screen it came from and
 * the back-to-root flag, which defaults to true there. The values are set only by the constructor.
 */
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class SessionDetailsParameter : IParameter
    {
        public TraningSessionDataModel SessionResult { get; private set; }

        public string NavigatedFromTitle { get; private set; }

        public bool IsBackToRootFuncAvailable { get; private set; }

        public SessionDetailsParameter(TraningSessionDataModel sessionResult, string navigatedFromTitle, bool isBackToRootFuncAvailable)
        {
            SessionResult = sessionResult;
            NavigatedFromTitle = navigatedFromTitle;
            IsBackToRootFuncAvailable = isBackToRootFuncAvailable;
        }
    }
}
