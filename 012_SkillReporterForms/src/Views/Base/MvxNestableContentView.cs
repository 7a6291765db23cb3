using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using SkillReporter.Core.Presentation.ViewModels.Base;

namespace SkillReporter.Forms.Views.Base
{
    /// <summary>
    /// A view hosted inside an MvxNestableContentPage; the page gives it its nested view model and
    /// passes on its own appearing and disappearing, which the view hands on to its view model.
    /// </summary>
    public abstract class MvxNestableContentView<TViewModel> : MvxContentView<TViewModel>, IMvxNestableContentView
        where TViewModel : class, IMvxViewModel
    {
        public virtual void OnAppearing()
        {
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        public virtual void OnDisappearing()
        {
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }
}
