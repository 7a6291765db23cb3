using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.SessionHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Forms.Views.Base;

namespace SkillReporter.Forms.Views.SessionHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile), MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, NoHistory = true)]
    public partial class SessionHistoryPage : BaseContentPage<SessionHistoryViewModel>
    {
        /// <summary>
        /// Presentation attribute puts this page in the master-detail detail area with NoHistory,
        /// so navigating away drops it from the back stack.
        /// </summary>
        public SessionHistoryPage()
        {
            // Loads the compiled XAML; controls and bindings exist only after this call.
            InitializeComponent();
        }
    }
}
