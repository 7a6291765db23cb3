/*
 * Wraps a single LoadingSessionType value for a navigation target. It is read-only once the
 * constructor sets it.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class LoadingSessionParameter : IParameter
    {
        public LoadingSessionType LoadingSessionType { get; }

        public LoadingSessionParameter(LoadingSessionType loadingSessionType)
        {
            LoadingSessionType = loadingSessionType;
        }
    }
}
