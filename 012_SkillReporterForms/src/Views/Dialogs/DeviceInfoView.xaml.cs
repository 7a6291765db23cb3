using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;

using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class DeviceInfoView : BasePopupPage<DeviceInfoDialogViewModel>
    {
        /// <summary>
        /// Parameterless constructor so the popup presenter can create the page and attach its
        /// DeviceInfoDialogViewModel.
        /// Code-behind for the device-info popup; the view model type comes from the BasePopupPage
        /// generic argument.
        /// </summary>
        public DeviceInfoView()
        {
            // Loads the compiled XAML layout.
            // Builds the controls from the compiled XAML, which must happen before any bindings
            // apply.
            InitializeComponent();
        }
    }
}
