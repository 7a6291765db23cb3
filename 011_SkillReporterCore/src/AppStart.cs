using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Zalrevel.Ble;
using Zalrevel.Ble.Firmware;
using Zalrevel.Ble.Firmware.LittleManikins;
using Zalrevel.Ble.Firmware.ResusciManikins;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Presentation.Navigation;
using SkillReporter.Core.Services.Database;
using Xamarin.Essentials;

namespace SkillReporter.Core
{
    /// <summary>
    /// Runs once at launch: startup work first, then navigation to the first screen through the
    /// app's own navigation service.
    /// </summary>
    public class AppStart : MvxAppStart
    {
        private readonly INavigationService navigationService;
        private readonly IDatabaseService databaseService;

        public AppStart(
            IMvxApplication app,
            IMvxNavigationService mvxNavigationService,
            INavigationService navigationService,
            IDatabaseService databaseService)
            : base(app, mvxNavigationService)
        {
            this.databaseService = databaseService;
            this.navigationService = navigationService;
        }

        /// <summary>
        /// The first screen is chosen by the navigation service instead of a fixed view model type.
        /// </summary>
        protected override Task NavigateToFirstViewModel(object hint = null) => this.navigationService.StartAppAsync();

        protected override async Task<object> ApplicationStartup(object hint = null)
        {
            try
            {
                // The elapsed time is sent as ticks of Stopwatch, whose length depends on
                // Stopwatch.Frequency, not as milliseconds.
                var timeTracking = new Stopwatch();
                timeTracking.Start();

                // The provider is configured before the open event is tracked, so the event goes
                // through the configured provider.
                Services.Analytics.AnalyticProvider.Configure();
                // The database is opened without awaiting, so startup does not wait for it;
                // failures there do not reach the catch below.
                this.databaseService.InitializeAsync().Forget();
                Services.Analytics.AnalyticProvider.TrackApplicationOpenEvent();

                // Both manikin families' latest firmware packages are added to the shared registry
                // before the first screen opens.
                FirmwarePackages.Add(Zalrevel.Ble.Firmware.LittleManikins.Packages.Latest);
                FirmwarePackages.Add(Zalrevel.Ble.Firmware.ResusciManikins.Packages.Latest);

                var result = await base.ApplicationStartup(hint);

                // KeepScreenOn touches the platform display and is set on the main thread, since
                // startup may run elsewhere.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DeviceDisplay.KeepScreenOn = true;
                });

                InitCalendarCrashFix();

                timeTracking.Stop();
                CrashAnalyticsService.Instance.TrackEvent("TrackTime",
                    "SkillReporter.Core.AppStart.ApplicationStartup",
                    timeTracking.ElapsedTicks.ToString());

                return result;
            }
            catch (Exception ex)
            {
                // The error is reported and then rethrown, so startup still fails rather than
                // continuing half initialised.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Each calendar type is constructed once so the types are referenced and present at
        /// runtime; the instances are discarded.
        /// </summary>
        private static void InitCalendarCrashFix()
        {
            //Otherwise does not work on iOS
            var chineseLunisolarCalendar = new ChineseLunisolarCalendar();
            var hebrewCalendar = new HebrewCalendar();
            var hijriCalendar = new HijriCalendar();
            var japaneseCalendar = new JapaneseCalendar();
            var japaneseLunisolarCalendar = new JapaneseLunisolarCalendar();
            var koreanCalendar = new KoreanCalendar();
            var koreanLunisolarCalendar = new KoreanLunisolarCalendar();
            var persianCalendar = new PersianCalendar();
            var taiwanCalendar = new TaiwanCalendar();
            var taiwanLunisolarCalendar = new TaiwanLunisolarCalendar();
            var thaiBuddhistCalendar = new ThaiBuddhistCalendar();
            var umAlQuraCalendar = new UmAlQuraCalendar();
        }
    }
}
