/*
 * Popup page for a DialogViewModel, built from compiled XAML and tagged with MvxPopUpPage.
 */
using Rg.Plugins.Popup.Enums;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;

namespace SkillReporter.Forms.Views.Dialogs
{
   [MvxPopUpPage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogView : BasePopupPage<DialogViewModel>
    {
        public DialogView() 
        {
            // Builds the element tree declared in the paired XAML; without this call the page
            // shows no content.
            this.InitializeComponent();
        }
    }
}
