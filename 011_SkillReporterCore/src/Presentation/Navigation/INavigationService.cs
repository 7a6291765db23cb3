/*
 * Declares the screen transitions that view models can request, each returning a Task so callers
 * can await it. Each target gets only the data it needs, such as a protocol, players, session
 * models or AED devices. Two methods return values: session details yield a SessionDetailsResult
 * and language configuration a nullable AedLanguagesType. The closing methods act on the existing
 * stack by view model instance, generic type or Type, and RemoveFromStack drops a view model type
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks;
using SkillReporter.Core.Presentation.ViewModels.Base;

namespace SkillReporter.Core.Presentation.Navigation
{
    public interface INavigationService
    {
        Task StartAppAsync();

        Task NavigateMainAsync();

        Task NavigateWelcomeAsync();

        Task NavigateLearnerAsync();

        Task NavigateWhatsNewAsync();

        Task NavigateResetPasswordAsync(string backText);

        Task NavigateMenuAsync();

        Task NavigateTrainingDevicesAsync(TrainingNavigationType type);

        Task NavigateDeviceManagementAsync();

        Task NavigateTrainingAsync(ResuscitationProtocolType protocol);

        Task NavigateAutoTrainingAsync(ResuscitationProtocolType protocol);

        Task NavigateChooseTrainingAsync();

        Task NavigateSessionHistoryAsync();

        Task NavigateSettingsAsync();

        // We need to use an on-air-existing task queue to not lose the already-started calculated values
        Task NavigateMultiSessionResultsAsync(IEnumerable<TraningSessionDataModel> sessionResults, TaskQueue pendingTasks);

        /// <summary>
        /// Awaits a SessionDetailsResult; isBackToRootFuncAvailable is true unless the caller
        /// passes false.
        /// </summary>
        Task<SessionDetailsResult> NavigateSessionDetailsAsync(TraningSessionDataModel sessionResult, string navigateFromTitle, bool isBackToRootFuncAvailable = true);

        Task NavigateCompareAsync(TraningSessionDataModel firstSession, TraningSessionDataModel secondSession);

        Task NavigateArrangeManikinsAsync(TrainingNavigationType type);

        Task NavigateDeveloperAsync();

        Task NavigatePlayersAsync();

        /// <summary>
        /// The protocol parameter is spelled potocol, so named arguments must use that spelling.
        /// </summary>
        Task NavigateRaceTrainingAsync(IEnumerable<RacePlayer> players, ResuscitationProtocolType potocol);

        Task NavigateRaceResultAsync(IEnumerable<RacePlayer> players);

        Task NavigateChokingBabyAsync();

        /// <summary>
        /// isOnlyAed defaults to true and backToRoot to false, so a call with no arguments passes
        /// (true, false).
        /// </summary>
        Task NavigateAedControlAsync(bool isOnlyAed = true, bool backToRoot = false);

        Task NavigateHelpAsync();

        Task NavigateSessionConfigurationAsync();

        Task NavigateBetaInfoAsync();

        Task NavigateSetupAedAsync(bool isFromOnlyAedControl);

        /// <summary>
        /// The result is a nullable AedLanguagesType, so callers check HasValue before using it.
        /// </summary>
        Task<AedLanguagesType?> NavigateLanguageConfigAsync(IEnumerable<AedDevice> aedDevices);

        /// <summary>
        /// Closes this particular view model instance, unlike the type-based methods below.
        /// </summary>
        Task CloseViewAsync(BaseViewModel viewModel);

        /// <summary>
        /// Generic form of CloseToView(Type); IViewModel must derive from BaseViewModel.
        /// </summary>
        Task CloseToView<IViewModel>() where IViewModel : BaseViewModel;

        Task CloseToView(Type viewModelType);

        Task CloseToRoot();

        /// <summary>
        /// Removal from the stack by generic type, with a Type overload for types known only at run
        /// time.
        /// </summary>
        Task RemoveFromStack<IViewModel>() where IViewModel : BaseViewModel;

        Task RemoveFromStack(Type viewModelType);
    }
}
