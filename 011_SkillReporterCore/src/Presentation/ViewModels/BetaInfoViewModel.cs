/*
 * Shows the beta information screen. When the user continues, it records the button tap in
 * analytics. It then opens the main screen if the what's-new screen was already shown, and the
 * what's-new screen otherwise.
 */
using System.Threading.Tasks;

using MvvmCross.Commands;

using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;

namespace SkillReporter.Core.Presentation.ViewModels
{
    public class BetaInfoViewModel : BaseViewModel
    {
        public MvxAsyncCommand ContinueCommand { get; }

        public override string AnalyticsTitle => "Start Setup AED";

        public BetaInfoViewModel()
        {
            ContinueCommand = new MvxAsyncCommand(OnContinueAsync);
        }
        /// <summary>
        /// TrackEvent only queues the send on a background task, so navigation starts without
        /// waiting for analytics.
        /// </summary>
        private Task OnContinueAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.TileClick, "Beta Info Continue Button");
            return SettingService.HasWhatsNewShown ? NavigationService.NavigateMainAsync() : NavigationService.NavigateWhatsNewAsync();
        }
    }
}
