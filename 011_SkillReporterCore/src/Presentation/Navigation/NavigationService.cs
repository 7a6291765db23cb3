/*
 * Routes every screen change in the app through MvvmCross's IMvxNavigationService. Each Navigate
 * method picks a view model type and, where the screen needs input, wraps its arguments in one of
 * the Parameters classes, which the target view model receives. StartAppAsync chooses the first
 * screen from the environment configuration, the stored settings and the runtime user, and it can
 * write IsFreeUser as a side effect. The Close and RemoveFromStack methods open no new screen:
 * they send presentation hints that the platform presenter applies to the existing back stack.
 * Methods that return a result type finish only when the opened screen closes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Core.Presentation.ViewModels.AedControl;
using SkillReporter.Core.Presentation.ViewModels.ArrangeManikins;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Core.Presentation.ViewModels.Learner;
using SkillReporter.Core.Presentation.ViewModels.Main;
using SkillReporter.Core.Presentation.ViewModels.Race;
using SkillReporter.Core.Presentation.ViewModels.SessionHistory;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Presentation.Navigation
{
    public class NavigationService : INavigationService
    {
        #region constants

        /// <summary>
        /// Number of days after ApiCheckedUserDate that StartAppAsync sends a logged-in user back
        /// to the welcome screen. Because the check uses &lt;=, a user at exactly 30 days already
        /// counts as expired.
        /// </summary>
        private const int DaysForReAuthorization = 30;

        #endregion

        /// <summary>
        /// Does all the actual navigation: every method in this class ends in a call on it,
        /// directly or through NavigateMainAsync or NavigateWelcomeAsync.
        /// </summary>
        private readonly IMvxNavigationService mvxNavigationService;
        /// <summary>
        /// Read for the login flag, the learner flag and the last API check date, and written in
        /// StartAppAsync only when login is disabled.
        /// </summary>
        private readonly ISettingService settingService;
        /// <summary>
        /// Supplies IsLogInEnable and IsRQI, which decide how StartAppAsync picks the start screen.
        /// </summary>
        private readonly IEnvironmentConfigurationService configurationService;
        /// <summary>
        /// Supplies the current User, which a learner needs in order to reach the main screen.
        /// </summary>
        private readonly IRuntimeValuesService runtimeValuesService;

        /// <summary>
        /// Stores the four services as given, with no null checks, and does nothing else.
        /// </summary>
        public NavigationService(IMvxNavigationService mvxNavigationService, ISettingService settingService,
            IEnvironmentConfigurationService configurationService, IRuntimeValuesService runtimeValuesService)
        {
            this.mvxNavigationService = mvxNavigationService;
            this.settingService = settingService;
            this.configurationService = configurationService;
            this.runtimeValuesService = runtimeValuesService;
        }

        /// <summary>
        /// With login disabled, the app goes straight to the main screen. With login enabled,
        /// reaching the main screen needs all three of these: the user is logged in or is a
        /// learner; a runtime User exists or the user is not a learner; the user is not logged in,
        /// or ApiCheckedUserDate plus 30 days is still later than the converted current UTC time.
        /// Any other combination opens the welcome screen.
        /// </summary>
        public Task StartAppAsync()
        {
            if (!configurationService.Configuration.IsLogInEnable)
            {
                // Set before navigating, so the flag already holds when the main screen loads. An
                // RQI configuration makes the user not free, and any other configuration makes
                // them free.
                settingService.IsFreeUser = !configurationService.Configuration.IsRQI;
                return NavigateMainAsync();
            }

            // Example: a logged-in non-learner whose last check was 10 days ago passes all three
            // clauses and reaches main. The same user checked 31 days ago fails the third clause
            // and lands on welcome. A learner with no runtime User fails the second clause and
            // also lands on welcome.
            if ((settingService.IsUserLogIn || settingService.IsLearnerUser) &&
                 (runtimeValuesService.User != null || !configurationService.Configuration.IsLogInEnable || !settingService.IsLearnerUser) &&
                 (!settingService.IsUserLogIn || !(settingService.ApiCheckedUserDate.AddDays(DaysForReAuthorization) <= DateTimeExtensions.ConvertToGregorianCalendar(DateTime.UtcNow))))
                return NavigateMainAsync();

            return NavigateWelcomeAsync();
        }

        public Task NavigateMainAsync() =>
            mvxNavigationService.Navigate<MainViewModel>();

        public Task NavigateWelcomeAsync() =>
            mvxNavigationService.Navigate<WelcomeViewModel>();

        public Task NavigateWhatsNewAsync() =>
            mvxNavigationService.Navigate<WhatsNewViewModel>();

        public Task NavigateLearnerAsync() =>
            mvxNavigationService.Navigate<LearnerDevicesViewModel>();

        /// <summary>
        /// backText reaches the reset-password screen as ResetPasswordParameter.BackText.
        /// </summary>
        public Task NavigateResetPasswordAsync(string backText) =>
            mvxNavigationService.Navigate<ResetPasswordViewModel, ResetPasswordParameter>(new ResetPasswordParameter(backText));

        public Task NavigateMenuAsync() =>
            mvxNavigationService.Navigate<MenuViewModel>();

        /// <summary>
        /// NavigateArrangeManikinsAsync uses the same TrainingDevicesParameter type, so both
        /// screens receive the navigation type in the same way.
        /// </summary>
        public Task NavigateTrainingDevicesAsync(TrainingNavigationType type) =>
            mvxNavigationService.Navigate<TrainingDevicesViewModel, TrainingDevicesParameter>(
                new TrainingDevicesParameter(type));

        public Task NavigateDeviceManagementAsync() =>
            mvxNavigationService.Navigate<DeviceManagementViewModel>();

        /// <summary>
        /// TrainingViewModel and AutoTrainingViewModel both receive the chosen protocol through a
        /// BaseTrainingParameter.
        /// </summary>
        public Task NavigateTrainingAsync(ResuscitationProtocolType protocol) =>
            mvxNavigationService.Navigate<TrainingViewModel, BaseTrainingParameter>(
                new BaseTrainingParameter(protocol));

        public Task NavigateAutoTrainingAsync(ResuscitationProtocolType protocol) =>
            mvxNavigationService.Navigate<AutoTrainingViewModel, BaseTrainingParameter>(
                new BaseTrainingParameter(protocol));

        public Task NavigateChooseTrainingAsync() =>
            mvxNavigationService.Navigate<ChooseTrainingViewModel>();

        public Task NavigateSessionHistoryAsync() =>
            mvxNavigationService.Navigate<SessionHistoryViewModel>();

        public Task NavigateSettingsAsync() =>
            mvxNavigationService.Navigate<SettingsViewModel>();

        /// <summary>
        /// The returned task finishes when the details screen closes and yields the
        /// SessionDetailsResult it closed with. isBackToRootFuncAvailable is true unless the caller
        /// says otherwise.
        /// </summary>
        public Task<SessionDetailsResult> NavigateSessionDetailsAsync(TraningSessionDataModel sessionResult,
            string navigatedFromTitle, bool isBackToRootFuncAvailable = true) =>
            mvxNavigationService.Navigate<SessionDetailsViewModel, SessionDetailsParameter, SessionDetailsResult>(
                new SessionDetailsParameter(sessionResult, navigatedFromTitle, isBackToRootFuncAvailable));

        /// <summary>
        /// pendingTasks is handed over as the same TaskQueue instance, so the results screen works
        /// on the queue the caller holds.
        /// </summary>
        public Task NavigateMultiSessionResultsAsync(IEnumerable<TraningSessionDataModel> sessionResults,
            TaskQueue pendingTasks) =>
            mvxNavigationService.Navigate<MultiSessionResultsViewModel, SessionResultParameter>(
                new SessionResultParameter(sessionResults, pendingTasks));

        public Task NavigateCompareAsync(TraningSessionDataModel firstSession, TraningSessionDataModel secondSession) =>
            mvxNavigationService.Navigate<CompareViewModel, CompareParameter>(
                new CompareParameter(firstSession, secondSession));

        public Task NavigateArrangeManikinsAsync(TrainingNavigationType type) =>
            mvxNavigationService.Navigate<ArrangeManikinsViewModel, TrainingDevicesParameter>(
                new TrainingDevicesParameter(type));

        public Task NavigateDeveloperAsync() =>
            mvxNavigationService.Navigate<DeveloperViewModel>();

        public Task NavigatePlayersAsync() =>
            mvxNavigationService.Navigate<PlayersViewModel>();

        public Task NavigateRaceTrainingAsync(IEnumerable<RacePlayer> players,
            ResuscitationProtocolType resuscitationProtocolType) =>
            mvxNavigationService.Navigate<RaceTrainingViewModel, RaceTrainingParameter>(
                new RaceTrainingParameter(players, resuscitationProtocolType));

        public Task NavigateRaceResultAsync(IEnumerable<RacePlayer> players) =>
            mvxNavigationService.Navigate<RaceDetailsViewModel, RaceDetailsParameter>(
                new RaceDetailsParameter(players));

        public Task NavigateChokingBabyAsync() =>
            mvxNavigationService.Navigate<ChokingBabyViewModel>();

        /// <summary>
        /// isSession is stored as AedControlParameter.IsOnlyAed, and backToRoot is false unless the
        /// caller passes true.
        /// </summary>
        public Task NavigateAedControlAsync(bool isSession, bool backToRoot = false) =>
            mvxNavigationService.Navigate<AedControlViewModel, AedControlParameter>(
                new AedControlParameter(isSession, backToRoot));

        public Task NavigateHelpAsync() =>
            mvxNavigationService.Navigate<HelpViewModel>();

        public Task NavigateSessionConfigurationAsync() =>
            mvxNavigationService.Navigate<SessionConfigurationViewModel>();

        public Task NavigateSetupAedAsync(bool isFromOnlyAedControl) =>
            mvxNavigationService.Navigate<SetupAedViewModel, SetupAedParameter>(
                new SetupAedParameter(isFromOnlyAedControl));

        /// <summary>
        /// Waits for the language screen to close, then unwraps its LanguageConfigResult. A null
        /// result, as when the screen closes without one, gives null instead of a language.
        /// </summary>
        public async Task<AedLanguagesType?> NavigateLanguageConfigAsync(IEnumerable<AedDevice> aedDevices)
        {
            var result = await mvxNavigationService.Navigate<ChangeAedLanguageViewModel, LanguageConfigParameter,
                LanguageConfigResult>(new LanguageConfigParameter(aedDevices));

            return result?.Language;
        }

        public Task NavigateBetaInfoAsync() =>
            mvxNavigationService.Navigate<BetaInfoViewModel>();

        /// <summary>
        /// Closes the given view model instance, not a type, so the caller must hold the live
        /// instance.
        /// </summary>
        public Task CloseViewAsync(BaseViewModel viewModel) =>
            mvxNavigationService.Close(viewModel);

        /// <summary>
        /// Pops the back stack back to the screen of type IViewModel, with animation turned off by
        /// the false argument.
        /// </summary>
        public Task CloseToView<IViewModel>()
            where IViewModel : BaseViewModel =>
                mvxNavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(IViewModel), false));

        /// <summary>
        /// Non-generic form of CloseToView, for view model types known only at run time.
        /// </summary>
        public Task CloseToView(Type viewModelType) =>
            mvxNavigationService.ChangePresentation(new MvxPopPresentationHint(viewModelType, false));

        /// <summary>
        /// Pops back to the first screen of the stack, also without animation.
        /// </summary>
        public Task CloseToRoot() =>
            mvxNavigationService.ChangePresentation(new MvxPopToRootPresentationHint(false));

        /// <summary>
        /// Asks the presenter to drop the IViewModel screen from the stack. Unlike CloseToView, it
        /// names the screen to remove rather than the screen to stop at.
        /// </summary>
        public Task RemoveFromStack<IViewModel>()
            where IViewModel : BaseViewModel =>
                mvxNavigationService.ChangePresentation(new MvxRemovePresentationHint(typeof(IViewModel)));

        /// <summary>
        /// Non-generic form of RemoveFromStack, for types known only at run time.
        /// </summary>
        public Task RemoveFromStack(Type viewModelType) =>
            mvxNavigationService.ChangePresentation(new MvxRemovePresentationHint(viewModelType));
    }
}
