/*
 * Shows a help screen whose title raises a change notification only when the text actually
 * changes. Its one async command logs a touch event under the view's analytics title, then opens a
 * fixed help page in the system-preferred browser.
 */
using MvvmCross.Commands;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base;
using System.Threading.Tasks;
using SkillReporter.Core.Services.Analytics;
using Zalrevel.Events.Models.Enums;
using Xamarin.Essentials;

namespace SkillReporter.Core.Presentation.ViewModels
{
    public class HelpViewModel : BaseViewModel
    {
        private const string HelpLink = "https://helpcenter.example/HelpCenter/s/topic/0TO0N000000ka99WAA/qcpr-apps";

        public override string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public override string AnalyticsTitle { get; } = "Help View";

        public MvxAsyncCommand OpepHelpLinkCommand { get; }

        private string _title = Resources.MenuView_Item_Help;

        public HelpViewModel()
        {
            OpepHelpLinkCommand = new MvxAsyncCommand(OnOpepHelpLinkAsync);
        }

        private Task OnOpepHelpLinkAsync()
        {
            // The event is logged before the browser is asked to open, so it is recorded even if
            // opening the page fails.
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Touch, "Help Button", EventType.Debug);

            return Browser.OpenAsync(HelpLink, BrowserLaunchMode.SystemPreferred);
        }
    }
}
