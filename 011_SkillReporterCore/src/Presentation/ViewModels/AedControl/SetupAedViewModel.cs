/*
 * Runs a step-by-step setup wizard for one AED trainer, tracking the current step in State and the
 * device in the shared aedDevice field. Initialize picks the first connected, unconfigured scanned
 * AED and starts at Connection or TurnOn. ContinueCommand then moves Connection to UpdateFirmware
 * (only when an update exists) or Rename, then PlaySound, Language and Success, while going back
 * steps from Language to PlaySound to Rename. The rename, audio, language and firmware actions all
 * target aedDevice, which device status messages can swap for another connected AED. When State or
 * the device list changes, the view's title texts are raised again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Ble.Firmware.Aeds;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.AedControl.Items;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Devices.Items;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Firmware;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Manikins.Aed;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using Zalrevel.Events.Models.Enums;
using Xamarin.Essentials;

namespace SkillReporter.Core.Presentation.ViewModels.AedControl
{
    /// <summary>
    /// MvvmCross calls Prepare with the navigation parameter before Initialize, so
    /// isFromOnlyAedControl is already set when the wizard starts.
    /// </summary>
    public class SetupAedViewModel : BaseDeviceViewModel, IMvxViewModel<SetupAedParameter>
    {
        /// <summary>
        /// Preselected when the list is built, and selected again each time the flow enters
        /// Language from PlaySound, which discards an earlier choice.
        /// </summary>
        private const AedLanguagesType DefaultLanguage = AedLanguagesType.English;
        /// <summary>
        /// A name whose two symbols both equal this value is rejected by RenameDevice, and the
        /// second symbol is flagged.
        /// </summary>
        private const string UnConfiguredAEDValue = "0";

        private readonly IAedBroadcasteService aedBroadcasteService;
        private readonly IFirmwareService firmwareService;

        private LanguageItemViewModel selectedLanguage;
        /// <summary>
        /// Target of every device call in the wizard. It may be null when no unconfigured AED is
        /// connected, and Continue on Connection then does nothing.
        /// </summary>
        private AedDevice aedDevice;
        /// <summary>
        /// Alternates OnPlayAudioAsync between its two broadcasts: false sends child mode next,
        /// true sends metronome next.
        /// </summary>
        private bool shouldChangeCommand;
        private bool isError;
        /// <summary>
        /// Recreated for each install run, and its handler is detached in that run's finally block.
        /// </summary>
        private Progress<UpdatingFirmwareProgress> progress;
        private SetupAedViewType state;
        /// <summary>
        /// Set in Prepare. When true, OnNavigateAedControlAedAsync only goes back and does not open
        /// AED control.
        /// </summary>
        private bool isFromOnlyAedControl;

        public override string AnalyticsTitle => "SetupAed";

        /// <summary>
        /// Only the Language and Rename steps have a title; every other step shows an empty string.
        /// </summary>
        public override string Title =>
            State switch
            {
                SetupAedViewType.Language => Resources.Languages,
                SetupAedViewType.Rename => Resources.Rename,
                _ => string.Empty
            };

        public SetupAedViewType State
        {
            get => state;
            set
            {
                if (state == value)
                    return;

                // Title is derived from State, so it is raised after each real change of step.
                SetProperty(ref state, value);
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string AedName => aedDevice?.Name;

        public LanguageItemViewModel SelectedLanguage
        {
            get => selectedLanguage;
            set
            {
                // Reassigning the current item returns here, before the deselect below, so that
                // item keeps its selected mark.
                if (Equals(selectedLanguage, value))
                    return;

                // The previous item is unmarked first so it no longer shows as chosen once the new
                // one is marked.
                if (selectedLanguage?.IsSelected == true)
                    selectedLanguage.IsSelected = false;

                if (SetProperty(ref selectedLanguage, value))
                {
                    // Choosing a language also collapses the full language list.
                    IsAllLanguagesAvailable = false;
                    selectedLanguage.IsSelected = true;
                    RaisePropertyChanged(nameof(SelectedLanguageTitle));
                }
            }
        }

        public string SelectedLanguageTitle => SelectedLanguage?.Title;

        /// <summary>
        /// Private setter: only the toggle command can open the list, and a new selection closes
        /// it.
        /// </summary>
        public bool IsAllLanguagesAvailable
        {
            get => _isAllLanguagesAvailable;
            private set
            {
                if (_isAllLanguagesAvailable == value)
                    return;

                _isAllLanguagesAvailable = value;
                RaisePropertyChanged(nameof(IsAllLanguagesAvailable));
            }
        }

        public MvxCommand ToggleLanguageCommand { get; }

        /// <summary>
        /// The first and second symbols are joined to form the new device name, for example "A" and
        /// "7" give "A7". Both are cleared when Connection moves on.
        /// </summary>
        public string FirstSymbol
        {
            get => _firstSymbol;
            set
            {
                if (string.Equals(_firstSymbol, value))
                    return;

                _firstSymbol = value;
                RaisePropertyChanged(nameof(FirstSymbol));
            }
        }

        public string SecondSymbol
        {
            get => _secondSymbol;
            set
            {
                if (string.Equals(_secondSymbol, value))
                    return;

                _secondSymbol = value;
                RaisePropertyChanged(nameof(SecondSymbol));
            }
        }

        public bool IsError
        {
            get => isError;
            set
            {
                if (isError == value)
                    return;

                // The check reads the new value, so clearing IsError also clears both per-symbol
                // flags, while setting it to true leaves them as they are.
                if (SetProperty(ref isError, value) && !IsError)
                {
                    IsErrorFirstSymbol = false;
                    IsErrorSecondSymbol = false;
                }
            }
        }

        public bool IsErrorFirstSymbol
        {
            get => _isErrorFirstSymbol;
            set
            {
                if (_isErrorFirstSymbol == value)
                    return;

                _isErrorFirstSymbol = value;
                RaisePropertyChanged(nameof(IsErrorFirstSymbol));
            }
        }

        public bool IsErrorSecondSymbol
        {
            get => _isErrorSecondSymbol;
            set
            {
                if (_isErrorSecondSymbol == value)
                    return;

                _isErrorSecondSymbol = value;
                RaisePropertyChanged(nameof(IsErrorSecondSymbol));
            }
        }

        /// <summary>
        /// Switches between the select and search wording on IsAnyAedDevices. RefreshUI raises it
        /// again whenever the device list or view changes.
        /// </summary>
        public string TitleText =>
            IsAnyAedDevices
                ? string.Format(Resources.SearchAedDevicesView_Title_Select_Aed_Mask, AedTrainerLabel)
                : string.Format(Resources.SearchAedDevicesView_Title_Search_Aed_Mask, AedTrainerLabel);

        /// <summary>
        /// The search variant is a fixed resource string, and only the select variant inserts the
        /// trainer label.
        /// </summary>
        public string MessageText =>
            IsAnyAedDevices
                ? string.Format(Resources.SearchAedDevicesView_Message_Select_Aed_Mask, AedTrainerLabel)
                : Resources.SearchAedDevicesView_Message_Search_Aed;

        /// <summary>
        /// Raised by Continue on Connection when the device battery is low, and cleared by
        /// TryAgainCommand. The step stays on Connection.
        /// </summary>
        public bool IsBatteryLowAvailable
        {
            get => _isBatteryLowAvailable;
            set
            {
                if (_isBatteryLowAvailable == value)
                    return;

                _isBatteryLowAvailable = value;
                RaisePropertyChanged(nameof(IsBatteryLowAvailable));
            }
        }

        public MvxCommand TryAgainCommand { get; }

        public MvxAsyncCommand PlayAudioCommand { get; }

        public MvxAsyncCommand NavigateAedControlCommand { get; }

        public MvxCommand NavigateAedConnectionCommand { get; }

        /// <summary>
        /// Reset to Start in Initialize. During an install it goes to Updating, then to Done or
        /// Failed.
        /// </summary>
        public UpdateAedFirmwareState FirmwareState
        {
            get => _firmwareState;
            private set
            {
                if (_firmwareState == value)
                    return;

                _firmwareState = value;
                RaisePropertyChanged(nameof(FirmwareState));
            }
        }

        /// <summary>
        /// A fraction rather than a percentage, as produced by OnProgressChanged.
        /// </summary>
        public float ProgressValue
        {
            get => _progressValue;
            private set
            {
                if (_progressValue == value)
                    return;

                _progressValue = value;
                RaisePropertyChanged(nameof(ProgressValue));
            }
        }

        public MvxAsyncCommand StartInstallingCommand { get; }

        public MvxAsyncCommand ContinueCommand { get; }

        public MvxObservableCollection<LanguageItemViewModel> LanguageItemSource { get; } = new MvxObservableCollection<LanguageItemViewModel>();
        private bool _isAllLanguagesAvailable;
        private string _firstSymbol;
        private string _secondSymbol;
        private bool _isErrorFirstSymbol;
        private bool _isErrorSecondSymbol;
        private bool _isBatteryLowAvailable;
        private UpdateAedFirmwareState _firmwareState;
        private float _progressValue;

        /// <summary>
        /// The first seven services go to the base device view model. The broadcast and firmware
        /// services are kept for the AED-specific calls.
        /// </summary>
        public SetupAedViewModel(
            IManikinsService manikinsService,
            IDialogService dialogService,
            IMvxMessenger mvxMessenger,
            IPhoneActionService phoneActionService,
            IRuntimeValuesService runtimeValuesService,
            IDatabaseService databaseService,
            ISessionsService sessionsService,
            IAedBroadcasteService aedBroadcasteService,
            IFirmwareService firmwareService) : base(manikinsService, dialogService, mvxMessenger, phoneActionService, runtimeValuesService, databaseService, sessionsService)
        {
            this.aedBroadcasteService = aedBroadcasteService;
            this.firmwareService = firmwareService;
            this.ContinueCommand = new MvxAsyncCommand(this.OnContinueAsync);
            this.ToggleLanguageCommand = new MvxCommand(this.OnToggleLanguage);
            this.PlayAudioCommand = new MvxAsyncCommand(this.OnPlayAudioAsync);
            this.TryAgainCommand = new MvxCommand(this.OnTryAgain);
            this.NavigateAedControlCommand = new MvxAsyncCommand(this.OnNavigateAedControlAedAsync);
            this.NavigateAedConnectionCommand = new MvxCommand(this.OnNavigateAedConnection);
            this.StartInstallingCommand = new MvxAsyncCommand(this.OnStartInstallingAsync);
        }

        public void Prepare(SetupAedParameter parameter)
        {
            this.isFromOnlyAedControl = parameter.IsFromOnlyAedControl;
        }

        /// <summary>
        /// State takes Connection when any scanned device is unconfigured, connected or not, and
        /// TurnOn otherwise. Example: one unconfigured but disconnected AED gives State Connection
        /// with aedDevice null, so Continue waits until a status message supplies a connected
        /// device.
        /// </summary>
        public override Task Initialize()
        {
            aedDevice = ManikinsService
                .GetScannedAedDevices()
                .FirstOrDefault(i => i.State == DeviceState.Connected && !i.IsConfigured);
            State = ManikinsService
                .GetScannedAedDevices()
                .Any(i => !i.IsConfigured) ?
                    SetupAedViewType.Connection : SetupAedViewType.TurnOn;
            FirmwareState = UpdateAedFirmwareState.Start;
            // Builds the language list and selects the default before the base initialization
            // runs.
            InitializeItemSources();

            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            // The text refresh runs without being awaited, so it does not hold up the base
            // ViewAppeared call.
            RefreshUI().Forget();
            base.ViewAppeared();
        }

        protected void InitializeItemSources()
        {
            // One item per AedLanguagesType value, with only the DefaultLanguage item created as
            // selected.
            LanguageItemSource.AddRange(
                EnumHelper
                    .GetValues<AedLanguagesType>()
                    .Select(e => new LanguageItemViewModel(e, e == DefaultLanguage)));
            // Goes through the SelectedLanguage setter, so the list starts collapsed and
            // SelectedLanguageTitle is raised for the default item.
            SelectedLanguage = LanguageItemSource.FirstOrDefault(i => i.IsSelected);
        }

        protected override Task OnGoBackAsync()
        {
            // Language and PlaySound step back inside the wizard without leaving the screen. Every
            // other step disconnects the current AED and runs the base back navigation.
            switch (State)
            {
                case SetupAedViewType.Language:
                    State = SetupAedViewType.PlaySound;
                    return Task.CompletedTask;

                case SetupAedViewType.PlaySound:
                    State = SetupAedViewType.Rename;
                    return Task.CompletedTask;

                default:
                    DisconnectAedDevice(aedDevice);
                    return base.OnGoBackAsync();
            }
        }

        private async Task OnContinueAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Continue Button");
            // Success has no case, so Continue does nothing on that step.
            switch (State)
            {
                case SetupAedViewType.Connection:
                    // With no connected, unconfigured AED, the step stays on Connection.
                    if (aedDevice == null)
                        break;

                    // A low battery shows the warning and keeps the step on Connection until Try
                    // Again and another Continue.
                    if (aedDevice.IsBatteryLow)
                    {
                        IsBatteryLowAvailable = true;
                        break;
                    }
                    
                    State = aedDevice.HasUpdate ?
                        SetupAedViewType.UpdateFirmware : SetupAedViewType.Rename;
                    FirstSymbol = string.Empty;
                    SecondSymbol = string.Empty;
                    break;

                case SetupAedViewType.Language:
                    // If the language call throws, the Success assignment below is skipped and the
                    // step stays on Language.
                    await SetLanguageAsync().ConfigureAwait(false);
                    State = SetupAedViewType.Success;
                    break;

                case SetupAedViewType.PlaySound:
                    // Resets the choice to the default language on each pass from PlaySound into
                    // Language.
                    SelectedLanguage =
                        LanguageItemSource.FirstOrDefault(i => i.Language == DefaultLanguage);
                    State = SetupAedViewType.Language;
                    break;

                case SetupAedViewType.Rename:
                    // When the name fails validation or the rename fails, the flow stays on Rename
                    // so the error flags or the warning remain visible.
                    if (!await RenameDevice().ConfigureAwait(false))
                    {
                        break;
                    }
                    State = SetupAedViewType.PlaySound;
                    break;

                case SetupAedViewType.TurnOn:
                    State = SetupAedViewType.Connection;
                    break;
                // Moves on to Rename whatever FirmwareState holds.
                case SetupAedViewType.UpdateFirmware:
                    State = SetupAedViewType.Rename;
                    break;
            }
        }

        private void OnToggleLanguage()
        {
            IsAllLanguagesAvailable = !IsAllLanguagesAvailable;
            // The analytics value is the new toggle state as text, "True" or "False".
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Toggle Button", EventType.UiInteraction, IsAllLanguagesAvailable.ToString());
        }

        private async Task SetLanguageAsync()
        {
            try
            {
                // IsBusy is cleared in finally, so a failed broadcast does not leave the view
                // busy.
                IsBusy = true;

                await aedBroadcasteService.SetLanguageAsync(
                    aedDevice, SelectedLanguage.Language).ConfigureAwait(false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnPlayAudioAsync()
        {
            try
            {
                IsBusy = true;

                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action,
                    "Play Audio");
                // The first press sends child mode off and the second sends metronome off, and
                // then the cycle repeats.
                if (!shouldChangeCommand)
                {
                    await aedBroadcasteService
                        .SetChildModeAsync(aedDevice, false).ConfigureAwait(false);
                    shouldChangeCommand = true;
                    return;
                }

                await aedBroadcasteService
                    .SetMetronomeAsync(aedDevice, false).ConfigureAwait(false);
                shouldChangeCommand = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task<bool> RenameDevice()
        {
            // Example: FirstSymbol "A" and SecondSymbol "" flag only the second symbol, set
            // IsError, and return false without contacting the device.
            IsErrorFirstSymbol = string.IsNullOrEmpty(FirstSymbol);
            IsErrorSecondSymbol = string.IsNullOrEmpty(SecondSymbol);
            IsError = IsErrorFirstSymbol || IsErrorSecondSymbol;
            if (IsError)
                return false;

            // Example: "0" and "0" fail here with the second symbol flagged, while "0" and "5"
            // pass on.
            if (FirstSymbol == UnConfiguredAEDValue && SecondSymbol == UnConfiguredAEDValue)
            {
                IsError = true;
                IsErrorSecondSymbol = true;
                return false;
            }

            try
            {
                IsBusy = true;
                // Clears any error left from an earlier attempt, which also clears both symbol
                // flags.
                IsError = false;

                // Connects first when the device has dropped, because the rename needs a
                // connection.
                if (aedDevice.State != DeviceState.Connected)
                    await ManikinsService.ConnectDeviceAsync(aedDevice).ConfigureAwait(false);

                ManikinsService.GetScannedAedDevices().FirstOrDefault(i => i.State == DeviceState.Connected && !i.IsConfigured);

                var isSucceed = await ManikinsService.RenameMinikinAsync(aedDevice, FirstSymbol + SecondSymbol)
                    .ConfigureAwait(false);
                // On failure a warning dialog is awaited, and false keeps the wizard on Rename.
                if (!isSucceed)
                {
                    await DialogService
                        .ShowComfirmAsync(Resources.Warning, "Could not rename manikin", Resources.Okay,
                            AlertObjectViewType.Warning)
                        .ConfigureAwait(false);
                    return false;
                }

                // After a successful rename the device is disconnected before the wizard moves to
                // PlaySound.
                await ManikinsService.DisconnectDeviceAsync(aedDevice, true).ConfigureAwait(false);
                return true;
            }
            finally
            {
                IsBusy = false;
                // Raised on both success and failure so the shown name follows the device's
                // current Name.
                await RaisePropertyChanged(nameof(AedName));
            }
        }

        /// <summary>
        /// Only unconfigured scanned AEDs appear in the list.
        /// </summary>
        protected override IEnumerable<ZalrevelDevice> GetDevices() =>
            ManikinsService.GetScannedAedDevices().Where(i => !i.IsConfigured);

        /// <summary>
        /// Refreshes the texts after the base rebuilds the list, so the select or search wording
        /// matches the new contents.
        /// </summary>
        protected override async Task RefreshDeviceCollection()
        {
            await base.RefreshDeviceCollection();
            await RefreshUI();
        }

        protected override async Task RemoveDevices(MvxObservableCollection<BaseItemViewModel> itemSource, TimeSpan delay, params BaseDeviceItemViewModel[] removedDevices)
        {
            // The base removal is awaited first, so the texts are refreshed against the shortened
            // list.
            await base.RemoveDevices(itemSource, delay, removedDevices);
            await RefreshUI();
        }

        protected override void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            // Messages that are not about a connected AED go only to the base handler.
            if (message.Device.State == DeviceState.Connected
                && message.Device is AedDevice device)
            {
                // When a different AED connects, the previous target is disconnected without
                // awaiting and the new device becomes the target. The same Id only refreshes the
                // reference.
                if (aedDevice != null && aedDevice.Id != device.Id)
                    DisconnectAedDevice(aedDevice).Forget();

                aedDevice = device;
            }
            base.OnUpdateDeviceStatusMessage(message);
        }

        protected override void OnDeviceDisappearedStatusMessage(DeviceDisappearedMessage message)
        {
            base.OnDeviceDisappearedStatusMessage(message);
            RefreshUI().Forget();
        }

        /// <summary>
        /// Hides the low-battery warning and leaves the step on Connection.
        /// </summary>
        private void OnTryAgain()
        {
            IsBatteryLowAvailable = false;
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Try Again");
        }

        /// <summary>
        /// Resolves to a completed task when the device is null, when no listed item has its Id
        /// with status Connected, or when that item has no DisconnectCommand. Otherwise it runs
        /// that item's disconnect.
        /// </summary>
        private Task DisconnectAedDevice(ZalrevelDevice device)
        {
            if (device == null)
                return Task.CompletedTask;

            return (BleManikinsItemSource.Cast<BleDeviceItemViewModel>().FirstOrDefault(
                    i => i.Device.Id == device.Id && i.ManikinConnectionStatus == DeviceState.Connected)
                ?.DisconnectCommand?.ExecuteAsync()) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Both texts depend on the device list, so they are raised together.
        /// </summary>
        private async Task RefreshUI()
        {
            await RaisePropertyChanged(nameof(TitleText));
            await RaisePropertyChanged(nameof(MessageText));
        }

        private async Task OnNavigateAedControlAedAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Navigate Aed Control Button");

            // Goes back first, which closes the wizard from the current step, and only then opens
            // AED control, unless the wizard was opened from AED control.
            await GoBack.ExecuteAsync();
            if (!isFromOnlyAedControl)
            {
                await NavigationService.NavigateAedControlAsync(true, true);
            }
        }

        private void OnNavigateAedConnection()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "AED Connection Button");
            // Returns straight to the Connection step, for example to choose another device.
            State = SetupAedViewType.Connection;
        }

        private async Task OnStartInstallingAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Updating firmware");
            var hasStoragePermission = await PhoneActionService.RequestStoragePermissionAsync().ConfigureAwait(false);
            // When permission is denied, the user sees an explanation and is sent to the app
            // settings. FirmwareState stays unchanged, so the install can be started again.
            if (!hasStoragePermission)
            {
                var message = string.Format(Resources.StoragePermissionPopup_Message_Mask, AppInfo.Name);
                await DialogService.ShowInfoAsync(Resources.StoragePermissionPopup_Title, message,
                    Resources.Okay, AlertType.Confirm).ConfigureAwait(false);
                await PhoneActionService.OpenApplicationSettingsAsync().ConfigureAwait(false);
            }
            else
            {
                try
                {
                    // Updating is set before the transfer starts, so the view can show progress
                    // during the awaited update.
                    FirmwareState = UpdateAedFirmwareState.Updating;
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Activity, "Change State", EventType.UiInteraction, State.ToString());
                    progress = new Progress<UpdatingFirmwareProgress>();
                    // Progress reports arrive through OnProgressChanged while UpdateFirmwareAsync
                    // runs.
                    progress.ProgressChanged += OnProgressChanged;
                    var result = await firmwareService.UpdateFirmwareAsync(aedDevice, progress).ConfigureAwait(false);
                    if (result)
                    {
                        // Reconnects only after a successful update. If the reconnect throws, the
                        // catch block below sets Failed instead of Done.
                        await ManikinsService.ReconnectManikinAsync(aedDevice).ConfigureAwait(false);
                    }
                    FirmwareState = result ? UpdateAedFirmwareState.Done : UpdateAedFirmwareState.Failed;
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Activity, "Change State", EventType.UiInteraction, State.ToString());
                }
                catch (Exception exception)
                {
                    // Any exception during the update or reconnect ends in Failed and is reported
                    // to crash analytics rather than passed to the command.
                    FirmwareState = UpdateAedFirmwareState.Failed;
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Activity, "Change State Crash", EventType.UiInteraction, State.ToString());
                    CrashAnalyticsService.Instance.TrackError(exception);
                }
                finally
                {
                    // Detaches the handler on success, failure or exception, so this run's
                    // progress object stops updating ProgressValue.
                    progress.ProgressChanged -= OnProgressChanged;
                }
            }
        }

        private void OnProgressChanged(object sender, UpdatingFirmwareProgress e)
        {
            // Example: a reported progress of 45 sets ProgressValue to 0.45.
            ProgressValue = e.Progress / 100f;
        }
    }
}
