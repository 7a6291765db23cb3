/*
 * Turns requests for dialogs, prompts, toasts and screens into MvvmCross navigations through the
 * one injected navigation service, which is the class's only state. Most methods build a parameter
 * object for a specific view model and either return the navigation task or await it and reduce
 * its nullable result to a plain value with a fallback. The awaited wrappers pass any exception to
 * AsyncErrorHandler.HandleException and then rethrow it. The methods that return the task directly
 * let exceptions reach the caller without that handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.REST;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Core.Presentation.Dialogs.UpdateApp;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.AedControl.Setup;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Core.Presentation.ViewModels.Shared;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace SkillReporter.Core.Services.Dialogs
{
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Assigned once in the constructor and used by every method to open and close view models.
        /// </summary>
        private readonly IMvxNavigationService mvxNavigationService;

        public DialogService(IMvxNavigationService mvxNavigationService)
        {
            this.mvxNavigationService = mvxNavigationService;
        }

        /// <summary>
        /// Passes an empty cancel text, so the confirm dialog gets no second label; the
        /// DialogResult is returned only as a plain Task, so the caller cannot read the choice.
        /// </summary>
        public Task ShowComfirmAsync(string title, string message, string acceptText, AlertObjectViewType? alertObjectViewType, params string[] boldText)
        {
            return ShowAlertDialogViewModel(AlertType.Confirm, title, message, acceptText, "", alertObjectViewType, boldText);
        }

        public async Task<ResultAlertType> ShowPromptAsync(string title, string message, string positiveText, string negativeText, AlertObjectViewType? alertObjectViewType = null)
        {
            try
            {
                var result = await ShowAlertDialogViewModel(AlertType.Prompt, title, message, positiveText, negativeText, alertObjectViewType);

                // A null result maps to ResultAlertType.None, so callers get a value even when the
                // dialog closes without reporting a choice.
                return result?.Result ?? ResultAlertType.None;
            }
            catch (Exception ex)
            {
                // The exception is reported here, and the bare throw that follows rethrows it with
                // its original stack trace, so callers still see the failure.
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        /// <summary>
        /// Uses fixed Delete and Cancel labels; returns true only for Positive, so a negative
        /// choice, None or a null result all give false.
        /// </summary>
        public async Task<bool> ShowRemovingAsync(string title, string message)
        {
            try
            {
                var result = await ShowAlertDialogViewModel(AlertType.Removing, title, message, Resources.Delete, Resources.Cancel);

                return result?.Result == ResultAlertType.Positive;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        /// <summary>
        /// All texts come from localized resources; AlertType.SingOut is used as it is spelled.
        /// </summary>
        public async Task<bool> ShowSignOutAsync()
        {
            try
            {
                var result = await ShowAlertDialogViewModel(AlertType.SingOut, Resources.DialogView_Delete_Sign_Out_Title, Resources.DialogView_Delete_Sign_Out_Message, Resources.Sign_Out, Resources.Cancel);

                return result?.Result == ResultAlertType.Positive;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        /// <summary>
        /// Maps results the same way as ShowPromptAsync, but with AlertType.Warning and no view
        /// type.
        /// </summary>
        public async Task<ResultAlertType> ShowWarningAsync(string title, string message, string positiveText, string negativeText)
        {
            try
            {
                var result = await ShowAlertDialogViewModel(AlertType.Warning, title, message, positiveText, negativeText);

                return result?.Result ?? ResultAlertType.None;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        /// <summary>
        /// Unlike the other alert helpers, this passes null rather than an empty string for the
        /// cancel text and the view type, and returns the raw DialogResult, which may be null.
        /// </summary>
        public Task<DialogResult> ShowInfoAsync(string title, string message, string buttonText, AlertType alertType)
        {
            var dialogParameter = new DialogParameter(title, message, buttonText, null, alertType, null);

            return this.mvxNavigationService.Navigate<DialogViewModel, DialogParameter, DialogResult>(dialogParameter);
        }

        public async Task<string> ShowEntryAsync(string title, string message, string value, string placeholder, AlertObjectViewType alertObjectViewType)
        {
            try
            {
                var parameters = new EntryTextParameter(title, message, value, placeholder, alertObjectViewType);

                var result = await this.mvxNavigationService.Navigate<EntryTextViewModel, EntryTextParameter, EntryTextResult>(parameters);

                // Returns the text the entry dialog reported, or null when it closed without a
                // result.
                return result?.Value;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        public async Task<LoadingSessionViewModel> ShowLoadingSessionAsync(LoadingSessionType type)
        {
            try
            {
                // The view model is created here rather than by the navigation service, so the
                // caller receives the same instance that is shown and can use it to update or
                // close it.
                var viewModel = new LoadingSessionViewModel();
                var parameters = new LoadingSessionParameter(type);

                await this.mvxNavigationService.Navigate(viewModel, parameters);

                return viewModel;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        public Task ShowUserDetailsAsync()
        {
            return this.mvxNavigationService.Navigate<UserDetailsViewModel>();
        }

        public Task ShowUpdatingAppAsync(ApplicationVersion applicationVersion)
        {
            var parameter = new UpdateAppParameter(applicationVersion);

            return this.mvxNavigationService.Navigate<UpdateAppViewModel, UpdateAppParameter>(parameter);
        }

        public async Task ShowToastAsync(string message)
        {
            try
            {
                var viewModel = new ToastViewModel();
                var param = new ToastParameter(message);

                // The toast opens, stays for 2000 ms, and is then closed through the same
                // instance; an awaiting caller therefore waits about two seconds plus the
                // navigation time.
                await this.mvxNavigationService.Navigate(viewModel, param);
                await Task.Delay(2000);
                await this.mvxNavigationService.Close(viewModel);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        /// <summary>
        /// Shared builder for every alert-style dialog: texts default to empty strings and boldText
        /// is forwarded, so all of them open DialogViewModel and return its DialogResult.
        /// </summary>
        private Task<DialogResult> ShowAlertDialogViewModel(AlertType alertType, string title, string message, string acceptText = "", string canceltext = "", AlertObjectViewType? alertObjectViewType = null, params string[] boldText)
        {
            var dialogParameter = new DialogParameter(title, message, acceptText, canceltext, alertType, alertObjectViewType, boldText);

            return this.mvxNavigationService.Navigate<DialogViewModel, DialogParameter, DialogResult>(dialogParameter);
        }

        public Task ShowSignInAsync(bool hasNavigateToMain, string prefilledEmail)
        {
            // The email is set through an object initializer after construction; a null
            // prefilledEmail is passed through unchanged.
            var signInParameter = new SignInParameter(hasNavigateToMain)
            {
                Email = prefilledEmail
            };

            return this.mvxNavigationService.Navigate<SignInViewModel, SignInParameter>(signInParameter);
        }

        public Task ShowSignUpAsync(RegistrationParameter signUpParameter)
        {
            return this.mvxNavigationService.Navigate<RegistrationViewModel, RegistrationParameter>(signUpParameter);
        }

        public async Task<bool> ShowInstallFirmwareAsync(ZalrevelDevice device, bool isUpdating)
        {
            try
            {
                var param = new InstallFirmwareParameter(device, isUpdating);
                var result = await this.mvxNavigationService.Navigate<InstallFirmwareViewModel, InstallFirmwareParameter, InstallFirmwareResult>(param);

                // False when the firmware view model returns no result, and otherwise whatever it
                // reports.
                return result?.IsInstalledFirmware ?? false;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        public async Task<bool> ShowRenamingDeviceAsync(ZalrevelDevice device)
        {
            try
            {
                var parameter = new RenameDeviceParameter(device);
                var result = await this.mvxNavigationService.Navigate<RenameDeviceViewModel, RenameDeviceParameter, RenameDeviceResult>(parameter);

                // A null result counts as not renamed.
                return result?.IsRenamed ?? false;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);

                throw;
            }
        }

        public Task<ScenarioConfigResult> ShowScenarioConfigAsync(IEnumerable<AedDevice> aedDevices, bool isAllDevices)
        {
            // The parameter constructor takes the flag first and the device list second, the
            // reverse of this method's argument order.
            var parameter = new ScenarioConfigParameter(isAllDevices, aedDevices);

            return mvxNavigationService.Navigate<ScenarioConfigViewModel, ScenarioConfigParameter, ScenarioConfigResult>(parameter);
        }

        public Task ShowStartSetupAedAsync(bool isFromOnlyAedControl = false)
        {
            // On UWP nothing is shown and an already completed task is returned, so callers
            // continue at once.
            if (DeviceInfo.Platform == DevicePlatform.UWP)
            {
                return Task.CompletedTask;
            }

            var param = new SetupAedParameter(isFromOnlyAedControl);

            // The DialogResult is discarded because the method's return type is a plain Task.
            return mvxNavigationService.Navigate<StartSetupAedViewModel, SetupAedParameter, DialogResult>(param);
        }

        public Task ShowDeviceInfoAsync(ZalrevelDevice device, Action callback = null)
        {
            // The optional callback travels inside the parameter to the info dialog; null is
            // allowed.
            var parameter = new ManikinInfoDialogParameter(device, callback);

            return mvxNavigationService.Navigate<DeviceInfoDialogViewModel, ManikinInfoDialogParameter>(parameter);
        }

        public Task<DialogResult> ShowFirmwareUpdateInfoAsync(string manikinName, FirmwareRestrictionType firmwareRestrictionType)
        {
            var parameter = new FirmwareDialogParameter(manikinName, firmwareRestrictionType);

            // iOS gets UpdateAvailableViewModel, and every other platform gets
            // OutdatedSoftwareViewModel with the same parameter and result type.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return mvxNavigationService.Navigate<UpdateAvailableViewModel, FirmwareDialogParameter, DialogResult>(parameter);
            }

            return mvxNavigationService.Navigate<OutdatedSoftwareViewModel, FirmwareDialogParameter, DialogResult>(parameter);
        }
    }
}
