/*
 * Holds a NavigateToMain flag fixed at construction and an Email that stays null until assigned.
 */
namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class SignInParameter : IParameter
    {
        public bool NavigateToMain { get; }

        public string Email { get; set; }

        public SignInParameter(bool navigateToMain)
        {
            NavigateToMain = navigateToMain;
        }
    }
}
