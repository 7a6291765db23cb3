/*
 * Declares a popup page for UserDetailsViewModel, tagged with MvxPopUpPage, whose XAML is compiled
 * at build time.
 */
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class UserDetailsView : BasePopupPage<UserDetailsViewModel>
    {
        public UserDetailsView()
        {
            // Builds the page from its XAML, so named elements stay null until this runs.
            this.InitializeComponent();
        }
    }
}
