/*
 * Code-behind for a XAML-compiled popup page, tagged with the MvxPopUpPage attribute and typed to
 * ChangeAedLanguageViewModel through its base class.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.AedControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class ChangeAedLanguageDialog : BasePopupPage<SkillReporter.Core.Presentation.ViewModels.AedControl.ChangeAedLanguageViewModel>
    {
        public ChangeAedLanguageDialog()
        {
            // Builds the controls declared in the matching XAML; without this call the popup shows
            // none of its markup.
            this.InitializeComponent();
        }
    }
}
