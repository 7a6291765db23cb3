/*
 * Provides the shared list-item logic for one connected or discoverable device, such as a manikin
 * or an AED: display text, battery display, menu options and the connect, disconnect, rename and
 * firmware-update flows. Derived items supply the battery percentage and the device-info action.
 * Most properties read straight from the wrapped device's current state, so nothing is cached;
 * after the device changes, RefreshUI, RaiseNameChanged or the command handlers must raise change
 * notifications so bound views re-read them. The update flows run a fixed chain of gates
 * (authorization, battery, storage permission, signal, confirmation) before the install dialog,
 * and undo a connection when a gate fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Events.Models.Enums;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.SimpleAudioPlayer;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace SkillReporter.Core.Presentation.ViewModels.Base.Items
{
    /// <summary>
    /// Base for device rows; holds the device, the connection channel it was listed under and a
    /// flag that allows or blocks user interaction, and builds its commands and option menu once in
    /// the constructor.
    /// </summary>
    public abstract class BaseDeviceItemViewModel : BaseItemViewModel
    {
        #region Fields and Constants

        /// <summary>
        /// Threshold for the phone's own battery, compared with Battery.ChargeLevel, which reports
        /// 0.0 to 1.0, so updates are refused below 10% charge.
        /// </summary>
        private const float MinBatteryChargeLevel = 0.10f;

        private SpinnerModel selectedOption;
        private MvxObservableCollection<SpinnerModel> optionsItemSource;
        /// <summary>
        /// Last battery state fetched by UpdateBatteryState; it stays at the enum default until the
        /// first successful fetch.
        /// </summary>
        private DeviceBatteryState batteryState;
        private bool isBatteryStateLoading;

        #endregion

        #region Properties
        
        /// <summary>
        /// Supplied by each derived item; BatteryLevelText treats 0 as not yet known and shows
        /// "...%" instead of a number.
        /// </summary>
        public abstract double BatteryLevelPercent { get; }
        public ZalrevelDevice Device { get; }
        public ConnectionDeviceType ConnectionType { get; }
        /// <summary>
        /// Builds the heading from the firmware type: AED devices get an "AED" prefix, Little
        /// devices add the firmware type and family (for example "Little Junior" plus the name),
        /// other known types show the name alone, and unmatched types show an empty string.
        /// </summary>
        public string Title
        {
            get
            {
                switch (Device.DeviceFirmwareType)
                {
                    case DeviceFirmwareType.Aed:
                        return $"AED {Device.Name}";

                    case DeviceFirmwareType.Little:
                        return $"{Device.DeviceFirmwareType} {FamilyType} {Device.Name}";

                    case DeviceFirmwareType.Resusci:
                        return $"{Device.Name}";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Non-manikin devices get text only when they are an unconfigured AED; manikins get a
        /// firmware-update notice first, otherwise a type label picked from family and firmware
        /// type.
        /// </summary>
        public virtual string Description
        {
            get
            {
                // Safety for null references.
                if (!(Device is ManikinDevice))
                {
                    if (IsAedDevice)
                    {
                        if (Device is Models.Devices.Aed.AedDevice device && !device.IsConfigured)
                        {
                            return Localization.Resources.AedDevicesView_SetupDevice_Description;
                        }
                    }

                    return string.Empty;
                }

                // The firmware-update notice takes priority over the manikin type label, so a
                // device in this state never shows its model.
                if (Device.State == DeviceState.NeedUpdatingFirmware)
                {
                    return Localization.Resources.ManikinsView_Item_Need_Updating_Firmware;
                }

                // For each family, any firmware type other than Resusci is labelled as the Little
                // variant; Baby is the fallback when the family is neither Anne nor Junior.
                if (FamilyType == ManikinFamilyType.Anne)
                {
                    if (Device.DeviceFirmwareType != DeviceFirmwareType.Resusci)
                    {
                        return Localization.Resources.ManikinsView_ManikinType_LittleAnne;
                    }

                    return Localization.Resources.ManikinsView_ManikinType_ResusciAnne;
                }

                if (FamilyType == ManikinFamilyType.Junior)
                {
                    if (Device.DeviceFirmwareType != DeviceFirmwareType.Resusci)
                    {
                        return Localization.Resources.ManikinsView_ManikinType_LittleJunior;
                    }

                    return Localization.Resources.ManikinsView_ManikinType_ResusciJunior;
                }

                if (Device.DeviceFirmwareType != DeviceFirmwareType.Resusci)
                {
                    return Localization.Resources.ManikinsView_ManikinType_LittleBaby;
                }

                return Localization.Resources.ManikinsView_ManikinType_ResusciBaby;
            }
        }

        /// <summary>
        /// Non-AED rows always show the description line; for AEDs it is hidden whenever the
        /// description is empty, except on a phone, where an empty description stays visible unless
        /// the device is Available.
        /// </summary>
        public bool IsDescriptionAvailable
        {
            get
            {
                if (!IsAedDevice)
                {
                    return true;
                }

                // The idiom decides the rule: on a phone only an Available AED with no text hides
                // the line, while on tablets and other idioms any empty description hides it.
                var currentDevice = DeviceInfo.Idiom;
                if



                (currentDevice == DeviceIdiom.Phone && ManikinConnectionStatus == DeviceState.Available && string.IsNullOrEmpty(Description))
                {
                    return false;
                }

                if

                (currentDevice != DeviceIdiom.Phone && string.IsNullOrEmpty(Description))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Picks the iOS-specific wording on iOS and the general wording on every other platform.
        /// </summary>
        public string OutdatedSoftwareMessage
        {
            get
            {
                return DeviceInfo.Platform == DevicePlatform.iOS
                    ? Localization.Resources.ManikinsView_Item_OutdatedSoftwareiOSMessage
                    : Localization.Resources.ManikinsView_Item_OutdatedSoftwareMessage;
            }
        }

        public DeviceState ManikinConnectionStatus => Device.State;

        public bool IsConnected => ManikinConnectionStatus == DeviceState.Connected;
        public bool IsConnectedFailed => ManikinConnectionStatus == DeviceState.Failed;

        /// <summary>
        /// Connecting requires room under the six-device limit, no failed or in-progress
        /// connection, usable controls and firmware that does not first need an update.
        /// </summary>
        public bool CanConnect => !IsMaxConnectedManikins && !IsConnectedFailed && !IsDeviceBusy && ControlsAvailable && ManikinConnectionStatus != DeviceState.NeedUpdatingFirmware;
        public bool CanDisconnect => !IsConnectedFailed && !IsDeviceBusy;

        /// <summary>
        /// Controls are off for devices needing authorization, disabled or failed; once the limit
        /// is reached only already connected rows keep their controls, and a row created with
        /// isEnable false never has them.
        /// </summary>
        public bool ControlsAvailable => ManikinConnectionStatus != DeviceState.NeedAuthorization &&
                                         ManikinConnectionStatus != DeviceState.Disable &&
                                         ManikinConnectionStatus != DeviceState.Failed &&
                                         ((!IsMaxConnectedManikins || IsConnected) && (IsEnable));
        /// <summary>
        /// Connecting and Disconnecting count as busy, which blocks both CanConnect and
        /// CanDisconnect until the transition ends.
        /// </summary>
        public bool IsDeviceBusy => ManikinConnectionStatus == DeviceState.Connecting ||
                                                ManikinConnectionStatus == DeviceState.Disconnecting;

        /// <summary>
        /// Counts connected, waiting and connecting devices on this row's channel only; for example
        /// 3 connected, 2 waiting and 1 connecting gives 6, which reaches the limit and blocks
        /// further connects on that channel.
        /// </summary>
        public bool IsMaxConnectedManikins => (ManikinsService.GetConnectedDevices(ConnectionType).Count() + ManikinsService.GetWaitConnectingDevices(ConnectionType).Count() + ManikinsService.GetConnectingDevices(ConnectionType).Count()) >= 6;

        /// <summary>
        /// Changing the state also notifies IsLowBattery and BatteryLevelText, because both are
        /// derived from it; setting the same value raises nothing.
        /// </summary>
        public DeviceBatteryState BatteryState
        {
            get => batteryState;
            set
            {
                if (batteryState == value)
                {
                    return;
                }

                batteryState = value;
                RaisePropertyChanged(() => IsLowBattery);
                RaisePropertyChanged(() => BatteryLevelText);
                RaisePropertyChanged(() => BatteryState);
            }
        }

        /// <summary>
        /// AED devices report low battery through their own flag; everything else, including an
        /// AED-typed device that is not an AedDevice instance, is low only when the fetched state
        /// is Critical.
        /// </summary>
        public bool IsLowBattery
        {
            get
            {
                if (Device.DeviceFirmwareType == DeviceFirmwareType.Aed)
                {
                    if (Device is Models.Devices.Aed.AedDevice aedDevice)
                    {
                        return aedDevice.IsBatteryLow;
                    }
                }

                return BatteryState == DeviceBatteryState.Critical;
            }
        }

        /// <summary>
        /// When the battery is not low, the text shows the whole-number percentage, truncated by
        /// the int cast, so 57.8 becomes "57%"; a percentage of exactly 0 shows "...%" instead. Low
        /// battery replaces the number with a warning.
        /// </summary>
        public string BatteryLevelText
        {
            get
            {
                if (!IsLowBattery)
                {
                    // Non-USB connections label a known percentage with the Charging resource, and
                    // USB connections with the Battery resource; an unknown level uses the Battery
                    // resource on both.
                    if (ConnectionType != ConnectionDeviceType.Usb)
                    {
                        if (BatteryLevelPercent != 0)
                        {
                            return $"{(int)BatteryLevelPercent}% {Localization.Resources.Charging}";
                        }

                        return $"...% {Localization.Resources.Battery}";
                    }

                    if (BatteryLevelPercent != 0)
                    {
                        return $"{(int)BatteryLevelPercent}% {Localization.Resources.Battery}";
                    }

                    return $"...% {Localization.Resources.Battery}";
                }

                return Localization.Resources.ManikinsView_Item_Low_Battery;
            }
        }

        /// <summary>
        /// Casts the device to ManikinDevice, so this is meant for manikin rows; Title and
        /// Description read it only on paths where the device is a manikin or a Little device.
        /// </summary>
        public ManikinFamilyType? FamilyType => ((ManikinDevice)Device)?.FamilyType;
        /// <summary>
        /// Backs the row's option menu; InitializeOptionItems replaces the whole collection rather
        /// than editing it, so bindings see one change per rebuild.
        /// </summary>
        public MvxObservableCollection<SpinnerModel> OptionsItemSource
        {
            get => optionsItemSource;
            set
            {
                if (Equals(optionsItemSource, value))
                {
                    return;
                }
                SetProperty(ref optionsItemSource, value);
            }
        }

        /// <summary>
        /// Works as a one-shot trigger: choosing an option runs its action without awaiting it,
        /// then the property is reset to null so the same option can be chosen again.
        /// </summary>
        public SpinnerModel SelectedOption
        {
            get => selectedOption;
            set
            {
                if (Equals(selectedOption, value))
                {
                    return;
                }

                SetProperty(ref selectedOption, value);

                // The reset to null re-enters this setter; this check stops that second pass after
                // SetProperty, so no action runs for it.
                if (value == null)
                {
                    return;
                }

                // The option's stored enum value decides the action; values not listed here are
                // stored and then cleared without doing anything.
                switch ((DeviceMenuOptions)value.EnumValue)
                {
                    case DeviceMenuOptions.Info:
                        // The info dialog's callback rebuilds the menu, since the device may have
                        // changed while the dialog was open.
                        DialogService.ShowDeviceInfoAsync(Device, () =>
                        {
                            InitializeOptionItems();
                        }).Forget();
                        break;
                    case DeviceMenuOptions.Disconnect:
                        DisconnectCommand.ExecuteAsync().Forget();
                        break;
                    case DeviceMenuOptions.Rename:
                        RenameCommand.ExecuteAsync().Forget();
                        break;
                    case DeviceMenuOptions.InstallUpdate:
                        InstallUpdateCommand.ExecuteAsync().Forget();
                        break;
                }

                SelectedOption = null;
            }
        }

        /// <summary>
        /// Guards UpdateBatteryState against overlapping fetches and lets views show a loading
        /// indicator.
        /// </summary>
        public bool IsBatteryStateLoading
        {
            get => isBatteryStateLoading;
            set
            {
                if (isBatteryStateLoading == value)
                {
                    return;
                }

                isBatteryStateLoading = value;
                RaisePropertyChanged(() => IsBatteryStateLoading);
            }
        }

        /// <summary>
        /// A notification badge shows for any pending firmware update, and otherwise only for an
        /// AED that has not yet been configured.
        /// </summary>
        public bool IsNotificationAvailable
        {
            get
            {
                if (Device.HasUpdate)
                {
                    return true;
                }

                if (IsAedDevice)
                {
                    if (Device is Models.Devices.Aed.AedDevice device)
                    {
                        return !device.IsConfigured;
                    }
                }

                return false;
            }
        }

        public bool HasUpdate => Device.HasUpdate;
        public bool IsEnable { get; }
        public bool IsInDFUMode => Device.IsInDFUMode;
        public bool HasLimitedFunctionality => Device.HasLimitedFunctionality;
        public bool IsAedDevice => Device.DeviceFirmwareType == DeviceFirmwareType.Aed;

        /// <summary>
        /// Services are resolved from the MvvmCross IoC container when each item is constructed, so
        /// they must be registered before any device item is created.
        /// </summary>
        protected IManikinsService ManikinsService { get; } = Mvx.IoCProvider.Resolve<IManikinsService>();
        protected IDialogService DialogService { get; } = Mvx.IoCProvider.Resolve<IDialogService>();
        protected IDatabaseService DatabaseService { get; } = Mvx.IoCProvider.Resolve<IDatabaseService>();
        protected ISettingService SettingService { get; } = Mvx.IoCProvider.Resolve<ISettingService>();
        protected IMvxMessenger MvxMessenger { get; } = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        protected IPhoneActionService PhoneActionService { get; } = Mvx.IoCProvider.Resolve<IPhoneActionService>();
        protected ISessionsService SessionsService { get; } = Mvx.IoCProvider.Resolve<ISessionsService>();
        protected INavigationService NavigationService { get; } = Mvx.IoCProvider.Resolve<INavigationService>();
        /// <summary>
        /// Screen name passed as the first argument of every analytics event these handlers record,
        /// except the forced-update event, which uses a fixed title.
        /// </summary>
        protected string AnalyticTitle { get; }

        public MvxAsyncCommand ConnectCommand { get; }
        public MvxAsyncCommand DisconnectCommand { get; }
        public MvxAsyncCommand RenameCommand { get; }
        public MvxAsyncCommand InstallUpdateCommand { get; }
        public MvxAsyncCommand ForceInstallUpdateCommand { get; }
        #endregion

        /// <summary>
        /// Stores the device and settings, wires each command to its handler and builds the initial
        /// menu; the menu depends on HasUpdate, IsAedDevice and the learner setting as they are at
        /// this moment.
        /// </summary>
        public BaseDeviceItemViewModel(ConnectionDeviceType connectionDeviceType, ZalrevelDevice device, bool isEnable, string analyticTitle)
        {
            Device = device;
            IsEnable = isEnable;

            AnalyticTitle = analyticTitle;

            ConnectionType = connectionDeviceType;

            ConnectCommand = new MvxAsyncCommand(OnDeviceConnectAsync);
            DisconnectCommand = new MvxAsyncCommand(OnDeviceDisconnectAsync);
            RenameCommand = new MvxAsyncCommand(OnRenameAsync);
            InstallUpdateCommand = new MvxAsyncCommand(OnInstallUpdateAsync);
            ForceInstallUpdateCommand = new MvxAsyncCommand(OnForceInstallUpdateAsync);
            // Builds the menu last, because it reads Device, which is only set by the lines above.
            InitializeOptionItems();
        }

        /// <summary>
        /// Each derived item decides how its device info is shown.
        /// </summary>
        protected abstract Task ShowDeviceInfoAsync();

        /// <summary>
        /// Re-notifies the state-derived properties after the device's state changes; for connected
        /// devices it also refreshes the battery on the main thread, without awaiting, so this
        /// method returns before the fetch ends.
        /// </summary>
        public virtual void RefreshUI()
        {
            RaisePropertyChanged(() => ManikinConnectionStatus);
            RaisePropertyChanged(() => IsConnected);
            RaisePropertyChanged(() => ControlsAvailable);
            RaisePropertyChanged(() => IsDeviceBusy);
            RaisePropertyChanged(() => IsDescriptionAvailable);
            RaisePropertyChanged(() => Description);

            if (IsConnected)
            {
                MainThread.InvokeOnMainThreadAsync(async () => { await UpdateBatteryState(); });
            }
        }

        /// <summary>
        /// Called from outside after a rename; it refreshes the same four properties as a confirmed
        /// rename in OnRenameAsync but leaves the menu as it is.
        /// </summary>
        public void RaiseNameChanged()
        {
            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => Description);
            RaisePropertyChanged(() => IsDescriptionAvailable);
            RaisePropertyChanged(() => IsNotificationAvailable);
        }

        /// <summary>
        /// Ignores the request while a disconnect is already running; a failure is logged and shown
        /// as a dialog, and the analytics event is recorded whether or not the disconnect
        /// succeeded.
        /// </summary>
        protected virtual async Task OnDeviceDisconnectAsync()
        {
            if (ManikinConnectionStatus != DeviceState.Disconnecting)
            {
                try
                {
                    await ManikinsService.DisconnectDeviceAsync(Device, true);
                }
                catch (Exception ex)
                {
                    CrashAnalyticsService.Instance.TrackError(ex);
                    await DialogService.ShowComfirmAsync(Localization.Resources.ManikinsView_Can_Not_Disconnected_Title, 
                                                        Localization.Resources.ManikinsView_Can_Not_Disconnected_Message, 
                                                        Localization.Resources.Okay,
                                                        AlertObjectViewType.Manikin);
                }

                AnalyticProvider.TrackEvent(AnalyticTitle, InteractionType.Touch, "Disconnect Button", EventType.FrontEnd, Device.DeviceFirmwareType.ToString());
            }
        }

        /// <summary>
        /// Builds the menu in a fixed order: Info always first, InstallUpdate only when an update
        /// is pending, Rename only for non-learner users, and Disconnect always last.
        /// </summary>
        protected virtual void InitializeOptionItems()
        {
            var options = new MvxObservableCollection<SpinnerModel>
            {
                new SpinnerModel(DeviceMenuOptions.Info.ToResources(IsAedDevice), DeviceMenuOptions.Info, true, false, SpinnerItemType.Info),
            };

            if (HasUpdate)
            {
                options.Add(new SpinnerModel(DeviceMenuOptions.InstallUpdate.ToResources(), DeviceMenuOptions.InstallUpdate, true, true, SpinnerItemType.Update));
            }

            if (!SettingService.IsLearnerUser)
            {
                // The notification flag on the Rename entry is set only for an AED whose name is
                // exactly "00".
                var isNotificationAvailable = this.IsAedDevice && Device.Name == "00";
                options.Add(new SpinnerModel(DeviceMenuOptions.Rename.ToResources(IsAedDevice), DeviceMenuOptions.Rename, true, isNotificationAvailable, SpinnerItemType.Edit));
            }

            options.Add(new SpinnerModel(DeviceMenuOptions.Disconnect.ToResources(), DeviceMenuOptions.Disconnect, true, false, SpinnerItemType.Cross));
            OptionsItemSource = options;
        }

        /// <summary>
        /// Records the tap first, then opens the rename dialog; only a confirmed rename refreshes
        /// the name-dependent properties and rebuilds the menu.
        /// </summary>
        protected virtual async Task OnRenameAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticTitle, InteractionType.Touch, "Rename Button", EventType.FrontEnd, Device.DeviceFirmwareType.ToString());
            var confirmed = await DialogService.ShowRenamingDeviceAsync(Device);

            if (confirmed)
            {
                await RaisePropertyChanged(() => Title);
                await RaisePropertyChanged(() => Description);
                await RaisePropertyChanged(() => IsDescriptionAvailable);
                await RaisePropertyChanged(() => IsNotificationAvailable);
                InitializeOptionItems();
            }
        }

        /// <summary>
        /// Acts only on Available devices in enabled rows; presses in any other state do nothing
        /// and record no analytics.
        /// </summary>
        protected virtual async Task OnDeviceConnectAsync()
        {
            if (ManikinConnectionStatus == DeviceState.Available && IsEnable)
            {
                // At the limit the user is offered a help article, opened in the external browser
                // on iOS and the system-preferred browser elsewhere, and the method returns before
                // recording the connect event.
                if (IsMaxConnectedManikins)
                {
                    if (await DialogService.ShowPromptAsync(Localization.Resources.ManikinsView_Max_Limit_Title, Localization.Resources.ManikinsView_Max_Limit_Message,
                        Localization.Resources.Learn_More, Localization.Resources.ManikinsView_Not_Now_Button, AlertObjectViewType.ExternalLink) == ResultAlertType.Positive)
                    {
                        await Browser.OpenAsync("https://help.example/HelpCenter/s/article/Why-is-QCPR-Training-App-limited-to-maximum-6-manikins",
                            (DeviceInfo.Platform == DevicePlatform.iOS) ? BrowserLaunchMode.External : BrowserLaunchMode.SystemPreferred);
                    }

                    return;
                }
                else
                {
                    await ManikinsService.ConnectDeviceAsync(Device);
                    // The limited-functionality flag is cleared before the firmware check below,
                    // so that the check can set it again for devices still running the outdated
                    // version.
                    Device.HasLimitedFunctionality = false;
                    // Runs the required-update flow when the device is in DFU mode, or when it is
                    // a legacy device with a force-updatable version whose modules await a
                    // package (PreparingForDfu).
                    if (Device.BleDevice != null && (IsInDFUMode ||
                        (Device.BleDevice.IsLegacyDevice() && Device.BleDevice.HasForceUpdatableVersion() && Device.BleDevice.FirmwareUpdateState == FirmwareUpdateState.PreparingForDfu)))
                    {
                        await HandleDeviceFirmwareRequiredUpdateAsync();
                    }
                    // Notifies the properties that a connect or the firmware check may have
                    // changed, then rebuilds the menu so InstallUpdate appears or disappears with
                    // HasUpdate.
                    await RaisePropertyChanged(() => IsConnectedFailed);
                    await RaisePropertyChanged(() => HasUpdate);
                    await RaisePropertyChanged(() => ManikinConnectionStatus);
                    await RaisePropertyChanged(() => IsDescriptionAvailable);
                    await RaisePropertyChanged(() => IsInDFUMode);
                    await RaisePropertyChanged(() => HasLimitedFunctionality);
                    await RaisePropertyChanged(() => IsNotificationAvailable);
                    InitializeOptionItems();
                }

                AnalyticProvider.TrackEvent(AnalyticTitle, InteractionType.Touch, "Connect Button", EventType.FrontEnd, Device.DeviceFirmwareType.ToString());
            }
        }

        /// <summary>
        /// Runs the user-triggered update through a chain of gates; each failed gate disconnects
        /// Little manikins, other than Baby, whose firmware is older than the outdated version,
        /// then stops.
        /// </summary>
        private async Task OnInstallUpdateAsync()
        {
            // CheckAuthorization returns false for every learner user, so learners never reach the
            // install step.
            if (!await CheckAuthorization())
            {
                await HandleOutdatedLittlesManikinDisconnectionAsync();
                return;
            }

            if (!await CanInstallUpdate())
            {
                await HandleOutdatedLittlesManikinDisconnectionAsync();
                return;
            }

            // Without storage permission the user is told why and sent to the app settings, and
            // the update is abandoned instead of retried.
            if (!await PhoneActionService.RequestStoragePermissionAsync())
            {
                var alertMessage = string.Format(Localization.Resources.StoragePermissionPopup_Message_Mask, AppInfo.Name);
                await DialogService.ShowInfoAsync(Localization.Resources.StoragePermissionPopup_Title, alertMessage, Localization.Resources.Okay, AlertType.Confirm);
                await PhoneActionService.OpenApplicationSettingsAsync();
                await HandleOutdatedLittlesManikinDisconnectionAsync();
                return;
            }

            // Anything other than a positive answer, including a dismissed prompt, cancels the
            // update.
            if (await DialogService.ShowPromptAsync(Localization.Resources.DialogView_Confirm_Update_Title, Localization.Resources.DialogView_Confirm_Update_Message, Localization.Resources.Update, Localization.Resources.Cancel, AlertObjectViewType.None) != ResultAlertType.Positive)
            {
                await HandleOutdatedLittlesManikinDisconnectionAsync();
                return;
            }

            // IsBusy covers only the install dialog; exceptions from it are logged and swallowed,
            // so the analytics event below still records the attempt.
            try
            {
                IsBusy = true;
                // A successful install clears limited functionality and re-notifies the
                // update-related properties, so the badge and the InstallUpdate menu entry
                // disappear once HasUpdate turns false.
                if (await DialogService.ShowInstallFirmwareAsync(Device, true))
                {
                    Device.HasLimitedFunctionality = false;
                    await RaisePropertyChanged(() => HasUpdate);
                    await RaisePropertyChanged(() => IsInDFUMode);
                    await RaisePropertyChanged(() => HasLimitedFunctionality);
                    await RaisePropertyChanged(() => IsNotificationAvailable);
                    InitializeOptionItems();
                }
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }

            AnalyticProvider.TrackEvent(AnalyticTitle, InteractionType.Touch, "Install Update Button", EventType.FrontEnd, Device.DeviceFirmwareType.ToString());
        }

        /// <summary>
        /// Forced update for devices whose state is NeedUpdatingFirmware; every other state makes
        /// this a no-op.
        /// </summary>
        private async Task OnForceInstallUpdateAsync()
        {
            if (Device.State == DeviceState.NeedUpdatingFirmware)
            {
                // Every device except a Little Junior is connected first, and the flow stops if
                // that connect does not end in Connected; a Little Junior goes straight to the
                // checks.
                if (!((Device as ManikinDevice)?.DeviceFirmwareType == DeviceFirmwareType.Little &&
                    FamilyType == ManikinFamilyType.Junior))
                {
                    await ManikinsService.ConnectDeviceAsync(Device);

                    if (Device.State != DeviceState.Connected)
                    {
                        return;
                    }
                }

                // Failed checks disconnect through DisconnectCommand, which skips the call if a
                // disconnect is already under way.
                if (!await CheckAuthorization())
                {
                    await DisconnectCommand.ExecuteAsync();
                    return;
                }

                if (!await CanInstallUpdate())
                {
                    await DisconnectCommand.ExecuteAsync();
                    return;
                }

                // A declined or failed install also disconnects, so the device is left connected
                // only after a successful update.
                if (await DialogService.ShowInstallFirmwareAsync(Device, true))
                {
                    Device.HasLimitedFunctionality = false;
                    await RaisePropertyChanged(() => HasUpdate);
                    await RaisePropertyChanged(() => IsInDFUMode);
                    await RaisePropertyChanged(() => HasLimitedFunctionality);
                    await RaisePropertyChanged(() => IsNotificationAvailable);
                    InitializeOptionItems();
                }
                else
                {
                    await DisconnectCommand.ExecuteAsync();
                }

                AnalyticProvider.TrackEvent($"{Localization.Resources.ManikinsView_Title}", InteractionType.Touch, "Force Install Update Button", EventType.FrontEnd, Device.DeviceFirmwareType.ToString());
            }
        }

        /// <summary>
        /// Fetches the battery state for a connected device unless a fetch is already running;
        /// errors are logged and leave the previous state in place.
        /// </summary>
        protected async Task UpdateBatteryState()
        {
            if (IsConnected && !IsBatteryStateLoading)
            {
                try
                {
                    try
                    {
                        // The flag is set before the await, so a second call arriving mid-fetch
                        // sees it and returns immediately.
                        IsBatteryStateLoading = true;

                        BatteryState = await ManikinsService.GetBatteryStateAsync(Device);
                    }
                    catch (Exception ex)
                    {
                        CrashAnalyticsService.Instance.TrackError(ex);
                    }
                }
                finally
                {
                    // Re-notifies the battery text even when the fetch failed, since the
                    // BatteryState setter only raises these when the value changed; the flag is
                    // cleared last.
                    await RaisePropertyChanged(() => IsLowBattery);
                    await RaisePropertyChanged(() => BatteryLevelText);
                    IsBatteryStateLoading = false;
                }
            }
        }

        /// <summary>
        /// Non-learner users pass at once; learners are always refused, and choosing Sign In
        /// disconnects all devices and navigates to the welcome screen, neither awaited.
        /// </summary>
        private async Task<bool> CheckAuthorization()
        {
            if (!SettingService.IsLearnerUser)
            {
                return true;
            }

            var result = await DialogService.ShowPromptAsync(Localization.Resources.SignInUpdateDialog_Title, Localization.Resources.SignInUpdateDialog_Message, Localization.Resources.Sign_In, Localization.Resources.SignInUpdateDialog_Skip_Update);

            if (result == ResultAlertType.Positive)
            {
                ManikinsService.DisconnectAllDevices().Forget();

                Mvx.IoCProvider.Resolve<INavigationService>().NavigateWelcomeAsync().Forget();
            }
            return false;
        }

        /// <summary>
        /// Checks in order the phone battery, the device battery state and then the device signal;
        /// the first failing check shows its dialog and returns false.
        /// </summary>
        private async Task<bool> CanInstallUpdate()
        {
            if (Battery.ChargeLevel < MinBatteryChargeLevel)
            {
                await DialogService.ShowComfirmAsync(
                    Localization.Resources.DialogView_Device_Battery_Title,
                    Localization.Resources.DialogView_Device_Battery_Message,
                    Localization.Resources.Skip_Update,
                    AlertObjectViewType.None);

                return false;
            }

            // Both Low and Critical block the update, although IsLowBattery treats only Critical
            // as low.
            if (BatteryState == DeviceBatteryState.Low || BatteryState == DeviceBatteryState.Critical)
            {
                await DialogService.ShowComfirmAsync(
                    Localization.Resources.DialogView_Manikin_Battery_Title,
                    Localization.Resources.DialogView_Manikin_Battery_Message,
                    Localization.Resources.Skip_Update,
                    AlertObjectViewType.None);

                return false;
            }

            // With a weak signal the prompt repeats: Retry loops until the signal is no longer
            // Low, while the other choice ends the check with false.
            if (Device.BleDevice.SignalStrengthEnum == SignalStrength.Low)
            {
                while (true)
                {
                    var confirmResult = await DialogService.ShowPromptAsync(
                        Localization.Resources.DialogView_Manikin_Signal_Strength_Title,
                        Localization.Resources.DialogView_Manikin_Signal_Strength_Message,
                        Localization.Resources.Retry
                        ,
                        Localization.Resources.Skip_Update,
                        AlertObjectViewType.None);

                    if (confirmResult == ResultAlertType.Positive && Device.BleDevice.SignalStrengthEnum != SignalStrength.Low)
                    {
                        break;
                    }

                    if (confirmResult != ResultAlertType.Positive)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Decides how strongly to warn about required firmware: DFU mode or a version older than
        /// the outdated version is Restricted, a newer version needs no warning, and the outdated
        /// version itself restricts a Junior to Limited.
        /// </summary>
        private async Task HandleDeviceFirmwareRequiredUpdateAsync()
        {
            var restrictionType = FirmwareRestrictionType.None;

            if (IsInDFUMode)
            {
                restrictionType = FirmwareRestrictionType.Restricted;
            }
            else
            {
                // Prefers the version read from the device and falls back to the one in its
                // advertisement data.
                var firmwareVersion = Device.BleDevice.FirmwareVersion ?? Device.BleDevice.AdvertisedLittleInfo?.FirmwareVersion;

                if (firmwareVersion > AppConstants.OutdatedLittleFirmwareVersion)
                {
                    return;
                }
                else if (firmwareVersion < AppConstants.OutdatedLittleFirmwareVersion)
                {
                    restrictionType = FirmwareRestrictionType.Restricted;
                }
                else
                {
                    // At exactly the outdated version, Junior and Anne both get limited
                    // functionality, but only a Junior changes the restriction type; Anne and
                    // other families keep None and still see the info dialog.
                    if (FamilyType == ManikinFamilyType.Junior)
                    {
                        restrictionType = FirmwareRestrictionType.Limited;
                        Device.HasLimitedFunctionality = true;
                    }
                    else if (FamilyType == ManikinFamilyType.Anne)
                    {
                        Device.HasLimitedFunctionality = true;
                    }
                }
            }

            // Builds the same title format that Title uses for Little devices.
            var deviceTitle = $"{Device.DeviceFirmwareType} {FamilyType} {Device.Name}";
            var alert = await DialogService.ShowFirmwareUpdateInfoAsync(deviceTitle, restrictionType);
            // On a positive answer iOS starts the in-app update without awaiting it; other
            // platforms disconnect Restricted devices and open the help article.
            if (alert?.Result == ResultAlertType.Positive)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    InstallUpdateCommand.ExecuteAsync().Forget();
                    return;
                }

                if (restrictionType == FirmwareRestrictionType.Restricted)
                {
                    await ManikinsService.DisconnectDeviceAsync(Device, true);
                }

                Browser.OpenAsync("https://help.example/HelpCenter/s/article/Update-the-software-on-your-manikins").Forget();
                return;
            }

            // Declining leaves Limited and None devices connected, while Restricted devices are
            // always disconnected.
            if (restrictionType == FirmwareRestrictionType.Restricted)
            {
                await ManikinsService.DisconnectDeviceAsync(Device, true);
            }
        }

        /// <summary>
        /// Disconnects a Little manikin that is not a Baby and whose firmware is older than the
        /// outdated version; every other device, including one at exactly that version, stays
        /// connected.
        /// </summary>
        private async Task HandleOutdatedLittlesManikinDisconnectionAsync()
        {
            if (Device.DeviceFirmwareType == DeviceFirmwareType.Little)
            {
                if (FamilyType != ManikinFamilyType.Baby)
                {
                    // Reads the firmware version from the same two sources as the required-update
                    // check, so both methods compare the same value.
                    var firmwareVersion = Device.BleDevice.FirmwareVersion ?? Device.BleDevice.AdvertisedLittleInfo?.FirmwareVersion;

                    if (firmwareVersion < AppConstants.OutdatedLittleFirmwareVersion)
                    {
                        await ManikinsService.DisconnectDeviceAsync(Device, true);
                    }
                }
            }
        }
    }
}
