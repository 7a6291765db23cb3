/*
 * Carries the backText string given to NavigateResetPasswordAsync to the reset-password screen.
 */
namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class ResetPasswordParameter : IParameter
    {
        public string BackText { get; }

        public ResetPasswordParameter(string backText)
        {
            BackText = backText;
        }
    }
}
