/*
 * Carries an ApplicationVersion object, set once by the constructor and stored as given, as an
 * IParameter.
 */
using SkillReporter.Core.Models.REST;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class UpdateAppParameter : IParameter
    {
        public ApplicationVersion ApplicationVersion { get; }

        public UpdateAppParameter(ApplicationVersion applicationVersion)
        {
            ApplicationVersion = applicationVersion;
        }
    }
}
