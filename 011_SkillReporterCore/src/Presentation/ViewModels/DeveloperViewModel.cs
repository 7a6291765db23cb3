/*
 * Backs a developer screen. It exposes feature-flag toggles and async commands for debugging
 * tasks: sharing or replacing the local database file, opening firmware install dialogs for
 * connected devices, previewing the outdated-software dialog, and sending an auto-mode control
 * write to a manikin. The toggles read and write the flags held by the runtime values service
 * directly, so the view model keeps no copy of them. The database, device and auto-mode handlers
 * set IsBusy while they run and clear it in a finally block. Replacing the database closes it,
 * overwrites its file, reassigns sessions and then reloads the session history into the runtime
 * values service.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Ble.ServiceDefinitions;
using MvvmCross.Commands;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Files;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Network;
using SkillReporter.Core.Services.Secure;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using Xamarin.Essentials;

namespace SkillReporter.Core.Presentation.ViewModels
{
    public class DeveloperViewModel : BaseViewModel
    {
        private readonly IDatabaseService databaseService;
        private readonly IFileService fileService;
        private readonly IManikinsService manikinsService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly IDialogService dialogService;
        private readonly IApiService apiService;
        private readonly ISecureService secureService;
        /// <summary>
        /// Title starts as "Developer" and can be changed through the setter. AnalyticsTitle is a
        /// fixed value, so changing Title does not affect it.
        /// </summary>
        private string _title = "Developer";

        public override string Title
        {
            get => _title;
            set
            {
                // Returning early on an equal value means PropertyChanged is raised only for a
                // real change.
                if (string.Equals(_title, value))
                    return;

                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public override string AnalyticsTitle => "Developer";

        public bool IsCprFeedbackEnable
        {
            // The value lives in the shared FeatureFlags object. Any other code holding the same
            // runtime values service sees a change made here.
            get => runtimeValuesService.FeatureFlags.CprFeedbackEnable;
            set
            {
                // The comparison goes through the getter, so it uses the flag's current value,
                // which another component may have set.
                if(IsCprFeedbackEnable == value)
                    return;

                runtimeValuesService.FeatureFlags.CprFeedbackEnable = value;
                RaisePropertyChanged(nameof(IsCprFeedbackEnable));
            }
        }

        public bool IsForceUpdateEnabled
        {
            get => runtimeValuesService.FeatureFlags.IsForceUpdateEnabled;
            set
            {
                if(IsForceUpdateEnabled == value)
                    return;

                runtimeValuesService.FeatureFlags.IsForceUpdateEnabled = value;
                RaisePropertyChanged(nameof(IsForceUpdateEnabled));
            }
        }


        /// <summary>
        /// The bound property name differs from the flag it wraps: IsShockAvailable reads and
        /// writes FeatureFlags.IsShockEnabled.
        /// </summary>
        public bool IsShockAvailable
        {
            get => runtimeValuesService.FeatureFlags.IsShockEnabled;
            set
            {
                if (IsShockAvailable == value)
                    return;

                runtimeValuesService.FeatureFlags.IsShockEnabled = value;
                RaisePropertyChanged(nameof(IsShockAvailable));
            }
        }

        public MvvmCross.Commands.MvxAsyncCommand ShareDatabaseCommand { get; }

        public MvvmCross.Commands.MvxAsyncCommand ChangeDatabaseCommand { get; }

        public MvvmCross.Commands.MvxAsyncCommand DowngradeManikinFirmwareCommand { get; }

        public MvvmCross.Commands.MvxAsyncCommand DowngradeAedFirmwareCommand { get; }

        public MvvmCross.Commands.MvxAsyncCommand OutdatedSoftwareDefaultCommand { get; }

        public MvvmCross.Commands.MvxAsyncCommand OutdatedSoftwareLimitedCommand { get; }

        public MvvmCross.Commands.MvxAsyncCommand OutdatedSoftwareRestrictedCommand { get; }

        public MvvmCross.Commands.MvxAsyncCommand SetAutoResuciCommand { get; }

        public DeveloperViewModel(IDatabaseService databaseService,
                                  IFileService fileService,
                                  IManikinsService manikinsService,
                                  IRuntimeValuesService runtimeValuesService,
                                  IDialogService dialogService,
                                  IApiService apiService,
                                  ISecureService secureService)
        {
            this.databaseService = databaseService;
            this.fileService = fileService;
            this.manikinsService = manikinsService;
            this.runtimeValuesService = runtimeValuesService;
            this.dialogService = dialogService;
            this.apiService = apiService;
            this.secureService = secureService;

            ShareDatabaseCommand = new MvxAsyncCommand(OnShareDatabaseAsync);
            ChangeDatabaseCommand = new MvxAsyncCommand(OnChangeDatabaseAsync);
            // Both downgrade commands share one handler. True picks the first connected BLE
            // manikin, and false picks the first connected BLE device whose firmware type is Aed.
            DowngradeManikinFirmwareCommand = new MvxAsyncCommand(() => OnDowngradeFirmwareAsync(true));
            DowngradeAedFirmwareCommand = new MvxAsyncCommand(() => OnDowngradeFirmwareAsync(false));
            // The three outdated-software commands show the same dialog with a fixed device name.
            // They differ only in the restriction type (None, Limited or Restricted), so each
            // variant can be previewed without a real device.
            OutdatedSoftwareDefaultCommand = new MvxAsyncCommand(async () =>
            {
                await dialogService.ShowFirmwareUpdateInfoAsync("Little Anne 99", FirmwareRestrictionType.None);
            });
            OutdatedSoftwareLimitedCommand = new MvxAsyncCommand(async () =>
            {
                await dialogService.ShowFirmwareUpdateInfoAsync("Little Anne 99", FirmwareRestrictionType.Limited);
            });
            OutdatedSoftwareRestrictedCommand = new MvxAsyncCommand(async () =>
            {
                await dialogService.ShowFirmwareUpdateInfoAsync("Little Anne 99", FirmwareRestrictionType.Restricted);
            });
            SetAutoResuciCommand = new MvxAsyncCommand(OnSetAutoResuciAsync);
        }

        private Task OnShareDatabaseAsync()
        {
            // Shares the file at DatabasePath and uses the current Title as the share sheet title.
            // This handler does not set IsBusy.
            return Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
            {
                Title = Title,
                File = new ShareFile(databaseService.DatabasePath)
            });
        }

        private async Task OnChangeDatabaseAsync()
        {
            var result = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = "Please select a db3"
            });
            // A null result means the user cancelled the picker. Returning here, before IsBusy is
            // set, leaves the database untouched.
            if (result == null)
                return;

            // There is no catch block, so a failure while copying or loading propagates to the
            // command. The finally block still clears IsBusy.
            try
            {
                IsBusy = true;

                // Get database.
                await databaseService.CloseAsync();
                // The database is closed first so its file can be overwritten at the same path.
                // Both streams are disposed before the session calls below, so the copy is
                // complete before the database is used again.
                using (Stream outputStream = await fileService.CreateFileAsync(databaseService.DatabasePath))
                {
                    using (Stream inputStream = await result.OpenReadAsync())
                    {
                        await inputStream.CopyToAsync(outputStream);
                    }
                }

                // Need to make sure all sessions are being aggregated to the new user.
                await databaseService.SetSessionsToUserAsync();

                // Load all sessions (this can be slow depending on the amount of sessions).
                runtimeValuesService.SessionsHistory = await databaseService.LoadAllSessionsAsync();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnDowngradeFirmwareAsync(bool isManikin)
        {
            try
            {
                IsBusy = true;

                // The null-conditional operators leave device null when no list is returned or
                // nothing matches. That null is still passed to the install dialog.
                var device = isManikin
                    ? manikinsService.GetConnectedManikins(ConnectionDeviceType.Ble)?.FirstOrDefault()
                    : manikinsService.GetConnectedDevices(ConnectionDeviceType.Ble)?.FirstOrDefault(c => c.DeviceFirmwareType == DeviceFirmwareType.Aed);

                await dialogService.ShowInstallFirmwareAsync(device, false);
            }
            catch (Exception e)
            {
                // The exception is reported to crash analytics and then swallowed, so the command
                // completes normally.
                CrashAnalyticsService.Instance.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnSetAutoResuciAsync()
        {
            try
            {
                IsBusy = true;
                // Only the first connected BLE manikin with Resusci firmware is used. If there is
                // none, nothing is written and the user gets no message.
                var manikin = manikinsService.GetConnectedManikins(ConnectionDeviceType.Ble)?.Where(c => c.DeviceFirmwareType == DeviceFirmwareType.Resusci).FirstOrDefault();
                // The result of TryWriteAsync is not checked. A failed write without an exception
                // leaves no trace, while a thrown exception goes to the catch below.
                if (manikin != null)
                    await VirtualCprServiceDefinition.VirtualCprControl.TryWriteAsync(manikin.BleDevice, VirtualCprControlEnum.SetAutoMode, true, 1, 0);
            }
            catch (Exception e)
            {
                CrashAnalyticsService.Instance.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
