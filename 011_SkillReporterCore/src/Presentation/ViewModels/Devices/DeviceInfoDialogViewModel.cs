/*
 * Shows a dialog with details about one manikin or AED trainer and lets the user start a firmware
 * update or read update guidance. Prepare takes the device and a callback from the navigation
 * parameter, and it must run before Initialize, because Initialize reads Device without a null
 * check. Initialize fills the bindable display properties from the device and from
 * IManikinsService, and it settles FWUpdateStatus. The three commands close this dialog and then
 * hand off to IDialogService, IManikinsService or the browser. The firmware version checks compare
 * against AppConstants.OutdatedLittleFirmwareVersion.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using JsonEvents.CPREvents.DataModel;
using Zalrevel.Ble.Firmware;
using MvvmCross.Commands;
using Newtonsoft.Json;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using Xamarin.Forms;
using Zalrevel.Ble.Constants.Enums;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;

namespace SkillReporter.Core.Presentation.ViewModels.Devices
{
    /// <summary>
    /// Bound by the manikin info dialog view; every settable property raises change notification
    /// only when its value really changes.
    /// </summary>
    public class DeviceInfoDialogViewModel : BaseDialogViewModel<ManikinInfoDialogParameter>
    {
        #region Dependencies
        private readonly IDialogService _dialogService;
        private readonly IManikinsService _manikinsService;
        #endregion

        #region Fields
        /// <summary>
        /// Invoked only after a firmware install reports success in OnUpdateDeviceAsync.
        /// </summary>
        private Action _callback;
        private ZalrevelDevice _device;
        /// <summary>
        /// Decides the update state the dialog shows; CanUpdate is derived from it.
        /// </summary>
        private ManikinInfoFWUpdateStatus _fwUpdateStatus;
        private bool _isAed;
        private string _type;
        private string _serialNumber;
        private string _mainFirmwareVersion;
        private string _blEFirmwareVersion;
        private string _deviceIsUpdatedUpdateText;
        private string _totalCompressions;
        private string _totalVentilations;

        private IMvxAsyncCommand _updateDeviceCommand;
        private IMvxAsyncCommand _moreInfoCommand;
        private IMvxAsyncCommand _openTechInfoCommand;
        #endregion

        #region Properties
        /// <summary>
        /// Also passed as the event title to every AnalyticProvider.TrackEvent call in this class.
        /// </summary>
        public override string AnalyticsTitle => "Manikin Info Popup";

        public Action Callback
        {
            get => _callback;
            set
            {
                if (Equals(_callback, value))
                    return;

                _callback = value;
                RaisePropertyChanged(() => Callback);
            }
        }

        public ZalrevelDevice Device
        {
            get => _device;
            private set
            {
                if (Equals(_device, value))
                    return;

                _device = value;
                // UpdateInfoAvailable reads Device, so bindings to it must refresh whenever the
                // device changes.
                RaisePropertyChanged(() => UpdateInfoAvailable);
                RaisePropertyChanged(() => Device);
            }
        }

        public ManikinInfoFWUpdateStatus FWUpdateStatus
        {
            get => _fwUpdateStatus;
            set
            {
                if (_fwUpdateStatus == value)
                    return;

                _fwUpdateStatus = value;
                // CanUpdate depends on this status, so it is notified along with it.
                RaisePropertyChanged(() => CanUpdate);
                RaisePropertyChanged(() => FWUpdateStatus);
            }
        }

        public bool IsAed
        {
            get => _isAed;
            set
            {
                if (_isAed == value)
                    return;

                _isAed = value;
                RaisePropertyChanged(() => IsAed);
            }
        }

        public string Type
        {
            get => _type;
            set
            {
                // The string setters compare case-insensitively, so a value that differs only in
                // letter case is neither stored nor notified.
                if (string.Equals(_type, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _type = value;
                RaisePropertyChanged(() => Type);
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        public string MainFirmwareVersion
        {
            get => _mainFirmwareVersion;
            set
            {
                if (string.Equals(_mainFirmwareVersion, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _mainFirmwareVersion = value;
                RaisePropertyChanged(() => MainFirmwareVersion);
            }
        }

        public string BLEFirmwareVersion
        {
            get => _blEFirmwareVersion;
            set
            {
                if (string.Equals(_blEFirmwareVersion, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _blEFirmwareVersion = value;
                RaisePropertyChanged(() => BLEFirmwareVersion);
            }
        }

        public string DeviceIsUpdatedUpdateText
        {
            get => _deviceIsUpdatedUpdateText;
            set
            {
                if (string.Equals(_deviceIsUpdatedUpdateText, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _deviceIsUpdatedUpdateText = value;
                RaisePropertyChanged(() => DeviceIsUpdatedUpdateText);
            }
        }

        public string TotalCompressions
        {
            get => _totalCompressions;
            set
            {
                if (string.Equals(_totalCompressions, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _totalCompressions = value;
                RaisePropertyChanged(() => TotalCompressions);
            }
        }

        public string TotalVentilations
        {
            get => _totalVentilations;
            set
            {
                if (string.Equals(_totalVentilations, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _totalVentilations = value;
                RaisePropertyChanged(() => TotalVentilations);
            }
        }

        /// <summary>
        /// True only when an update is Available and the app is not running on UWP. For example,
        /// Available on Android gives true, while Available on UWP or Updated on any platform gives
        /// false.
        /// </summary>
        public bool CanUpdate => FWUpdateStatus == ManikinInfoFWUpdateStatus.Available && Xamarin.Forms.Device.RuntimePlatform != "UWP";

        public IMvxAsyncCommand UpdateDeviceCommand
        {
            get => _updateDeviceCommand;
            set
            {
                if (Equals(_updateDeviceCommand, value))
                    return;

                _updateDeviceCommand = value;
                RaisePropertyChanged(() => UpdateDeviceCommand);
            }
        }

        public IMvxAsyncCommand MoreInfoCommand
        {
            get => _moreInfoCommand;
            set
            {
                if (Equals(_moreInfoCommand, value))
                    return;

                _moreInfoCommand = value;
                RaisePropertyChanged(() => MoreInfoCommand);
            }
        }

        public IMvxAsyncCommand OpenTechInfoCommand
        {
            get => _openTechInfoCommand;
            set
            {
                if (Equals(_openTechInfoCommand, value))
                    return;

                _openTechInfoCommand = value;
                RaisePropertyChanged(() => OpenTechInfoCommand);
            }
        }

        /// <summary>
        /// Off UWP this is always true; on UWP it is true only for a Little device, and a null
        /// Device on UWP gives false.
        /// </summary>
        public bool UpdateInfoAvailable => Xamarin.Forms.Device.RuntimePlatform != "UWP" || Device?.DeviceFirmwareType == DeviceFirmwareType.Little;
        #endregion

        public DeviceInfoDialogViewModel(IDialogService dialogService, IManikinsService manikinsService)
        {
            _dialogService = dialogService;
            _manikinsService = manikinsService;

            // Each command is created once here and runs its handler asynchronously.
            UpdateDeviceCommand = new MvxAsyncCommand(OnUpdateDeviceAsync);
            MoreInfoCommand = new MvxAsyncCommand(OnMoreInfoAsync);
            OpenTechInfoCommand = new MvxAsyncCommand(OnOpenTechInfo);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Set first because the Type text, the lifetime data lookup and the up-to-date message
            // all branch on it.
            IsAed = Device.DeviceFirmwareType == DeviceFirmwareType.Aed;
            // The await means the continuation has assigned SerialNumber before Type and the
            // versions are filled.
            await _manikinsService.GetSerialNumberAsync(Device)
                .ContinueWith(r => SerialNumber = r.Result);
            Type = IsAed ? "AED Trainer" : Device.ZalrevelDeviceType.ToString();
            // Each version stays null when the BLE device, its module list or a module of the
            // wanted type is missing.
            MainFirmwareVersion = Device.BleDevice?.FirmwareModules?
                .FirstOrDefault(m => m.FirmwareModuleType == FirmwareModuleType.Main)?.Version.ToString();
            BLEFirmwareVersion = Device.BleDevice?.FirmwareModules?
                .FirstOrDefault(m => m.FirmwareModuleType == FirmwareModuleType.SoftDevice)?.Version.ToString();

            // Lifetime counts are fetched only for manikins; if the service returns null, both
            // totals keep their previous values.
            if (!IsAed)
            {
                var manikinLifeTimeData = await _manikinsService.GetManikinLifeTimeData(Device);
                if (manikinLifeTimeData != null)
                {
                    // "N0" drops decimals and groups digits with a space, so 1234567 is shown as
                    // "1 234 567".
                    var format = new NumberFormatInfo { NumberGroupSeparator = " " };
                    TotalCompressions = manikinLifeTimeData.TotalNumberOfCompressions.Value.ToString("N0", format);
                    TotalVentilations = manikinLifeTimeData.TotalNumberOfVentilations.Value.ToString("N0", format);
                }
            }

            // Only a device whose modules await a package (PreparingForDfu) yields Outdated or
            // Available. Every other state, including a null BLE device, counts as Updated.
            if (Device.BleDevice?.FirmwareUpdateState == FirmwareUpdateState.PreparingForDfu)
            {
                // On iOS, or for any non-Little device, such a device is always shown
                // as Available and never as Outdated.
                if (Xamarin.Forms.Device.RuntimePlatform != "iOS" && 
                    Device.DeviceFirmwareType == DeviceFirmwareType.Little &&
                    Device.BleDevice.HasForceUpdatableVersion())
                    FWUpdateStatus = ManikinInfoFWUpdateStatus.Outdated;
                else
                    FWUpdateStatus = ManikinInfoFWUpdateStatus.Available;
            }
            else
            {
                FWUpdateStatus = ManikinInfoFWUpdateStatus.Updated;
                // The up-to-date text is set only in this branch; in the Outdated and Available
                // cases it keeps its previous value.
                DeviceIsUpdatedUpdateText = IsAed
                    ? string.Format(Resources.ManikinInfo_AedIsUpToDate_Mask, "AED Trainer")
                    : Resources.ManikinInfo_ManikinIsUpToDateMessage;
            }
        }

        public override void Prepare(ManikinInfoDialogParameter parameter)
        {
            // Only stores the parameter values; all device reads wait for Initialize.
            Callback = parameter.Callback;
            Device = parameter.Device;
        }

        private async Task OnUpdateDeviceAsync()
        {
            // The tap is tracked before the connection check, so it is logged even when nothing
            // else happens.
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Input, "Update now");

            // Returns silently when there is no device or it is disconnected; the check reads
            // BleDevice without a null guard.
            if (Device == null || !Device.BleDevice.IsConnected)
                return;

            // Closes this dialog before the install dialog opens.
            await OnGoBackAsync();

            var result = await _dialogService.ShowInstallFirmwareAsync(Device, true);
            // A successful install lifts the limited-functionality flag and notifies the caller
            // through Callback.
            if (result)
            {
                Device.HasLimitedFunctionality = false;
                Callback?.Invoke();
            }
            else if (Device.DeviceFirmwareType == DeviceFirmwareType.Little)
            {
                // After a failed or declined install, a Little device that is not in the Baby
                // family and is below the outdated version gets disconnected.
                var manikinType = Device.BleDevice.DeviceType.ToManikinFamily();
                var firmwareVersion = Device.BleDevice.FirmwareVersion ?? Device.BleDevice.AdvertisedLittleInfo?.FirmwareVersion;
                if (manikinType != ManikinFamilyType.Baby && firmwareVersion < AppConstants.OutdatedLittleFirmwareVersion)
                {
                    await _manikinsService.DisconnectDeviceAsync(Device, true);
                }
            }
        }

        private async Task OnOpenTechInfo()
        {
            // Loads the tech info text from the service and shows it in a confirm dialog with a
            // single Okay button.
            var info = await _manikinsService.GetManikinTechInfo(Device);
            await _dialogService.ShowComfirmAsync(Resources.ManikinsView_Manikin_Info, info, Resources.Okay, AlertObjectViewType.Manikin);
        }

        private async Task OnMoreInfoAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Input, "More info");

            // Closes this dialog before the firmware info dialog appears.
            await GoBack.ExecuteAsync();
            var manikinType = Device.BleDevice.DeviceType.ToManikinFamily();
            var firmwareVersion = Device.BleDevice.FirmwareVersion ?? Device.BleDevice.AdvertisedLittleInfo?.FirmwareVersion;

            // Cleared here, then set again below only for Junior or Anne devices that are exactly
            // at the outdated version.
            Device.HasLimitedFunctionality = false;

            var restrictionType = FirmwareRestrictionType.None;
            // A device above the outdated version returns here with the flag cleared and no
            // dialog.
            if (firmwareVersion > AppConstants.OutdatedLittleFirmwareVersion)
                return;

            // Below the threshold the device is Restricted; at exactly the threshold a Junior is
            // Limited with the flag set, an Anne stays None with the flag set, and other families
            // stay None.
            if (firmwareVersion < AppConstants.OutdatedLittleFirmwareVersion)
                restrictionType = FirmwareRestrictionType.Restricted;
            else if (manikinType == ManikinFamilyType.Junior)
            {
                restrictionType = FirmwareRestrictionType.Limited;
                Device.HasLimitedFunctionality = true;
            }
            else if (manikinType == ManikinFamilyType.Anne)
                Device.HasLimitedFunctionality = true;

            // The dialog title joins the firmware type, the manikin family and the device name,
            // separated by spaces.
            var result = await _dialogService.ShowFirmwareUpdateInfoAsync(
                $"{Device.DeviceFirmwareType} {manikinType} {Device.Name}",
                restrictionType);

            if (result?.Result == ResultAlertType.Positive)
            {
                // On iOS a positive answer runs the in-app update command; on other platforms it
                // opens the help article instead.
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                    await (UpdateDeviceCommand?.ExecuteAsync());
                else
                {
                    // A Restricted device is disconnected before the browser opens, and also when
                    // the user declines the dialog.
                    if (restrictionType == FirmwareRestrictionType.Restricted)
                        await _manikinsService.DisconnectDeviceAsync(Device, true);

                    // The browser call is not awaited, so the handler finishes without waiting for
                    // the page to open.
                    Xamarin.Essentials.Browser.OpenAsync("https://help-center.example/HelpCenter/s/article/Update-the-software-on-your-manikins").Forget();
                }
            }
            else if (restrictionType == FirmwareRestrictionType.Restricted)
                await _manikinsService.DisconnectDeviceAsync(Device, true);
        }
    }
}
