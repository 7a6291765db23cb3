/*
 * Code-behind for a popup page typed to InstallFirmwareViewModel, with its XAML compiled at build
 * time.
 */
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class InstallFirmwareView : BasePopupPage<InstallFirmwareViewModel>
    {
        public InstallFirmwareView()
        {
            // Builds the page from its XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
