using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(Position = MasterDetailPosition.Detail, NoHistory = true)]
    public partial class SettingsPage : BaseContentPage<SettingsViewModel>
    {
        /// <summary>
        /// Shown as the detail page of the master-detail layout; NoHistory keeps it off the back
        /// stack.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
