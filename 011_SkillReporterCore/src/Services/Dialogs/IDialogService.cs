/*
 * Shows app dialogs and awaits their outcome: sign-out, removal and firmware-install dialogs
 * return bool, warnings and prompts return ResultAlertType, and entries return the typed string.
 * Others return a DialogResult, the loading view model or a ScenarioConfigResult. Several take an
 * AlertObjectViewType to choose the view shown inside the alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.REST;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;

namespace SkillReporter.Core.Services.Dialogs
{
    public interface IDialogService
    {
        Task<bool> ShowSignOutAsync();

        Task<bool> ShowRemovingAsync(string title, string message);

        Task<DialogResult> ShowInfoAsync(string title, string message, string buttonText, AlertType alertType);

        Task<ResultAlertType> ShowWarningAsync(string title, string message, string positiveText, string negativeText);

        /// <summary>
        /// boldText is a params array, so callers list any number of strings after the view type,
        /// or none.
        /// </summary>
        Task ShowComfirmAsync(string title, string message, string acceptText, AlertObjectViewType? alertObjectViewType, params string[] boldText);

        /// <summary>
        /// alertObjectViewType defaults to null here, while ShowEntryAsync requires it.
        /// </summary>
        Task<ResultAlertType> ShowPromptAsync(string title, string message, string positiveText, string negativeText, AlertObjectViewType? alertObjectViewType = null);

        Task<string> ShowEntryAsync(string title, string message, string value, string placeholder, AlertObjectViewType alertObjectViewType);

        /// <summary>
        /// Returns the LoadingSessionViewModel shown for the given loading phase.
        /// </summary>
        Task<LoadingSessionViewModel> ShowLoadingSessionAsync(LoadingSessionType type);

        Task ShowUserDetailsAsync();

        Task ShowUpdatingAppAsync(ApplicationVersion applicationVersion);

        Task ShowToastAsync(string message);

        Task ShowSignInAsync(bool hasNavigateToMain, string preffiledEmail = null);

        Task ShowSignUpAsync(RegistrationParameter signUpParameter);

        Task<bool> ShowInstallFirmwareAsync(ZalrevelDevice device, bool isUpdating);

        Task<bool> ShowRenamingDeviceAsync(ZalrevelDevice device);

        Task<ScenarioConfigResult> ShowScenarioConfigAsync(IEnumerable<AedDevice> aedDevices, bool isAllDevices);

        /// <summary>
        /// isFromOnlyAedControl defaults to false here but has no default in NavigateSetupAedAsync.
        /// </summary>
        Task ShowStartSetupAedAsync(bool isFromOnlyAedControl = false);

        Task<DialogResult> ShowFirmwareUpdateInfoAsync(string manikinName, FirmwareRestrictionType firmwareRestrictionType);

        Task ShowDeviceInfoAsync(ZalrevelDevice device, Action callback);
    }
}
