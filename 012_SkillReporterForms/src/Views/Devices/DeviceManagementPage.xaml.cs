using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(Position = MasterDetailPosition.Detail, NoHistory = true)]
    public partial class DeviceManagementPage : BaseContentPage<DeviceManagementViewModel>
    {
        /// <summary>
        /// Shown as the detail page of the master-detail layout; NoHistory keeps it off the back
        /// stack.
        /// </summary>
        public DeviceManagementPage()
        {
            InitializeComponent();
        }
    }
}
