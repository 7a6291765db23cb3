/*
 * Code-behind for a compiled-XAML popup page, typed to the shared UpdateAvailableViewModel and
 * tagged with MvxPopUpPage.
 */
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class UpdateAvailableView : BasePopupPage<Core.Presentation.ViewModels.Shared.UpdateAvailableViewModel>
    {
        public UpdateAvailableView()
        {
            // Builds the page from its XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
