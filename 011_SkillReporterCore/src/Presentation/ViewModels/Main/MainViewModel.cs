/*
 * Main-screen view model that tracks whether the side menu is open and, on initialization, starts
 * loading the user, the session history and a desktop update check. Initialize subscribes to
 * hide-menu and sign-out messages and then starts InitializeData without awaiting it.
 * InitializeData awaits LoadUser first, so any login-state sign-out happens before the history
 * preload and the version check start. Those two then run concurrently, unawaited. The menu flag
 * is shared with other views through the messenger: opening publishes MenuOpenedMessage, and
 * HideMenuMessage closes it.
 */
using System;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using Xamarin.Essentials;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.ViewModels.Main
{
    public class MainViewModel : BaseViewModel
    {
        private readonly IDatabaseService databaseService;
        private readonly IDialogService dialogService;
        private readonly IEnvironmentConfigurationService configurationService;
        private readonly IManikinsService manikinsService;
        private readonly IRuntimeValuesService runtimeValuesService;

        public override string AnalyticsTitle => "Main View";

        public bool IsMenuOpened
        {
            get => isMenuOpened;
            set
            {
                // The early return means analytics and MenuOpenedMessage fire only on a real
                // false-to-true change, not when true is set repeatedly.
                if (isMenuOpened == value) return;

                SetProperty(ref isMenuOpened, value);
                // Only opening is tracked and published. Closing the menu, including through
                // HideMenuMessage, sends nothing.
                if (value)
                {
                    AnalyticProvider.TrackEvent(
                        "MenuView",
                        InteractionType.ButtonTap,
                        "Open Menu",
                        EventType.UserInteraction);

                    Messenger.Publish(new MenuOpenedMessage(this));
                }
            }
        }

        private bool isMenuOpened;

        public MvxAsyncCommand ShowMenuViewModelCommand { get; }

        public MainViewModel(
            IDatabaseService databaseService,
            IDialogService dialogService,
            IEnvironmentConfigurationService configurationService,
            IManikinsService manikinsService,
            IRuntimeValuesService runtimeValuesService
        )
        {
            this.databaseService = databaseService;
            this.dialogService = dialogService;
            this.configurationService = configurationService;
            this.manikinsService = manikinsService;
            this.runtimeValuesService = runtimeValuesService;
            ShowMenuViewModelCommand = new MvxAsyncCommand(OnShowMenuViewModelAsync);
        }

        public override Task Initialize()
        {
            // Strong references make the messenger keep these handler delegates alive. Nothing
            // else needs to hold them.
            Messenger.Subscribe<HideMenuMessage>(OnHideMenuMessage, MvxReference.Strong);
            Messenger.Subscribe<SingOutMessage>(OnSingOutMessage, MvxReference.Strong);

            // Initialize returns before the user load finishes. Failures inside InitializeData go
            // to Forget and do not surface from this method.
            InitializeData().Forget();

            return base.Initialize();
        }

        /// <summary>
        /// By SignOut, disconnect really connected manikins
        /// </summary>
        protected override void OnSingOutMessage(SingOutMessage obj)
        {
            base.OnSingOutMessage(obj);

            // Device disconnection starts after the base sign-out handling and is not awaited.
            manikinsService.DisconnectAllDevices().Forget();
        }
        
        private void OnHideMenuMessage(HideMenuMessage obj) => IsMenuOpened = false;

        private Task OnShowMenuViewModelAsync() => NavigationService.NavigateMenuAsync();

        private async Task InitializeData()
        {
            await LoadUser();
            PreloadSessionsHistory().Forget();
            CheckNewAppVersion().Forget();
        }

        private async Task PreloadSessionsHistory()
        {
            // The loaded list replaces the SessionsHistory held by the runtime values service,
            // which other code reads.
            runtimeValuesService.SessionsHistory = await databaseService.LoadAllSessionsAsync();
        }

        private async Task CheckNewAppVersion()
        {
            // The update check runs only on the desktop idiom.
            if (DeviceInfo.Idiom != DeviceIdiom.Desktop) return;

            var result = await ApiService.GetNewApplicationVersionAsync();
            // Version throws on a malformed string. A three-part string such as "2.1.0" yields
            // Revision -1.
            var newVersion = new Version(result.Version);
            var currentVersion = new Version(VersionTracking.CurrentVersion);

            if (newVersion.Major.Equals(currentVersion.Major)
                && newVersion.Minor.Equals(currentVersion.Minor)
                && newVersion.Build.Equals(currentVersion.Build)
                && newVersion.Revision.Equals(currentVersion.Revision))
                return;

            // Only a Positive answer starts the update. The other button just closes the prompt.
            if (await dialogService.ShowPromptAsync(
                    Resources.NewVersionView_Title,
                    string.Format(Resources.NewVersionView_Message_Mask, AppName),
                    Resources.NewVersionView_Install_Now,
                    Resources.NewVersionView_Install_On_Next_Launch,
                    AlertObjectViewType.Download) == ResultAlertType.Positive)
                await dialogService.ShowUpdatingAppAsync(result);
        }

        private async Task LoadUser()
        {
            // The login flow applies only when the configuration is not IsRQI and the subscription
            // is not one of the no-login kinds. Otherwise the user is marked as not a learner.
            if (!configurationService.Configuration.IsRQI &&
                configurationService.Configuration.SubscriptionVersion !=
                SubscriptionVersion.FreeNoLogin &&
                configurationService.Configuration.SubscriptionVersion !=
                SubscriptionVersion.ProNoLogin)
            {
                // The user and their settings are reloaded only when none is in memory but
                // settings say someone is logged in. A null user passes a null id to both calls.
                if (runtimeValuesService.User is null && SettingService.IsUserLogIn)
                {
                    await Task.Delay(2000);
                    var user = await databaseService.LoadUserAsync();
                    var setting = await databaseService.GetUserSettingAsync(user?.Id);
                    SettingService.SetUserSetting(setting, user?.Id);
                }

                // If the stored last-open date is not earlier than now, for example equal or later
                // after the clock moved back, the user is signed out instead of the date being
                // updated.
                if (SettingService.LastAppOpenedDate < DateTime.UtcNow.ConvertToGregorianCalendar())
                {
                    SettingService.LastAppOpenedDate = DateTime.UtcNow.ConvertToGregorianCalendar();
                }
                else
                {
                    await SingOutCommand.ExecuteAsync();
                }

                if (runtimeValuesService.User.IsFree()) return;

                // A null OrganizationService or ExpirationDate makes this comparison false, so
                // there is no sign-out. An expiry of yesterday, compared against local time, signs
                // the user out.
                if (runtimeValuesService.User.OrganizationService?.ExpirationDate <= DateTime.Now)
                {
                    await SingOutCommand.ExecuteAsync();
                }
            }
            else
            {
                SettingService.IsLearnerUser = false;
            }
        }
    }
}
