/*
 * Carries two flags to the AED control screen. NavigationService fills IsOnlyAed from its
 * isSession argument.
 */
namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class AedControlParameter : IParameter
    {
        public bool IsOnlyAed { get; }

        public bool BackToRoot { get; }

        public AedControlParameter(bool isOnlyAed, bool backToRoot)
        {
            IsOnlyAed = isOnlyAed;
            BackToRoot = backToRoot;
        }
    }
}
