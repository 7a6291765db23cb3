/*
 * Appearing and disappearing callbacks for content views nested inside another view.
 */
namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    public interface IMvxNestableContentView
    {
        void OnAppearing();

        void OnDisappearing();
    }
}
