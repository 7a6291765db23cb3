/*
 * Declares a popup page for OutdatedSoftwareViewModel, marked with MvxPopUpPage and with its XAML
 * compiled at build time.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using SkillReporter.Core.Presentation.ViewModels.Shared;
using SkillReporter.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [MvxPopUpPage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutdatedSoftwareView : Base.BasePopupPage<OutdatedSoftwareViewModel>
    {
        public OutdatedSoftwareView()
        {
            // Builds the elements declared in the paired XAML file, so they exist before the page
            // is shown.
            InitializeComponent();
        }
    }
}
