/*
 * Carries one flag, IsFromOnlyAedControl, fixed at construction, as an IParameter.
 */
namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class SetupAedParameter : IParameter
    {
        public bool IsFromOnlyAedControl { get; }

        public SetupAedParameter(bool isFromOnlyAedControl)
        {
            IsFromOnlyAedControl = isFromOnlyAedControl;
        }
    }
}
