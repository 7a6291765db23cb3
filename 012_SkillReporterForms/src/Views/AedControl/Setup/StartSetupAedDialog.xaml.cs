/*
 * Code-behind for a XAML-compiled popup page bound to StartSetupAedViewModel, marked with the
 * MvxPopUpPage attribute.
 */
using Xamarin.Forms.Xaml;
using SkillReporter.Core.Presentation.ViewModels.AedControl.Setup;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;

namespace SkillReporter.Forms.Views.AedControl.Setup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class StartSetupAedDialog : BasePopupPage<StartSetupAedViewModel>
    {
        public StartSetupAedDialog()
        {
            // Builds the page's elements from its compiled XAML, so named elements exist only
            // after this call.
            InitializeComponent();
        }
    }
}
