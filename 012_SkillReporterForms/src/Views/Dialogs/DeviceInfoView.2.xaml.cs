using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class DeviceInfoView : BasePopupPage<DeviceInfoDialogViewModel>
    {
        /// <summary>
        /// Code-behind for the device-info popup; the view model type comes from the BasePopupPage
        /// generic argument.
        /// </summary>
        public DeviceInfoView()
        {
            // Builds the controls from the compiled XAML, which must happen before any bindings
            // apply.
            InitializeComponent();
        }
    }
}
