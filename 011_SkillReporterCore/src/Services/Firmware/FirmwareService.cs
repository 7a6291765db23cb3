/*
 * Installs firmware on a connected device and streams progress to the caller's reporter. Manikins
 * go through a BLE firmware installation per module, and AEDs go through a firmware installer fed
 * with a staged package's bytes. Each public entry point follows the same steps: it rejects a null
 * device, requires storage permission, sets the device's installing flag, dispatches on the
 * firmware type, and clears the flag in a finally block. The progress reporter, the current
 * installation, the current module and the AED installer live in fields that the event handlers
 * read. This lets one operation run at a time; a second AED install is refused while the installer
 * field is set.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using System.Threading.Tasks;
using System.Reflection;
using System.ComponentModel;
using SkillReporter.Core.Models;
using SkillReporter.Core.Services.Manikins;
using Zalrevel.McuMgr.Common.Events;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Infrastructure;
using System.Diagnostics.CodeAnalysis;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Services.Analytics;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Events;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Exceptions;

using EFirmwareInstallationMode = Zalrevel.McuMgr.FirmwareInstaller.Contracts.Enums.EFirmwareInstallationMode;
using EFirmwareInstallationState = Zalrevel.McuMgr.FirmwareInstaller.Contracts.Enums.EFirmwareInstallationState;

using FirmwareInstallation = Zalrevel.Ble.Firmware.FirmwareInstallation;
using FirmwareInstallationOnLittle = Zalrevel.Ble.Firmware.FirmwareInstallationOnLittle;
using FirmwareInstallationOnResusciMain = Zalrevel.Ble.Firmware.FirmwareInstallationOnResusciMain;
using FirmwareModule = Zalrevel.Ble.Firmware.FirmwareModule;
using FirmwarePackage = Zalrevel.Ble.Firmware.FirmwarePackage;
using MaintenanceOperation = Zalrevel.Ble.Maintenance.MaintenanceOperation;
using MaintenanceOperationState = Zalrevel.Ble.Maintenance.MaintenanceOperationState;

namespace SkillReporter.Core.Services.Firmware
{
    public class FirmwareService : IFirmwareService
    {
        /// <summary>
        /// Passed as pipelineDepth to the AED installer.
        /// </summary>
        private const int FirmwareInstallationPipelineDepth = 1; //this is how many packets you can send at a time. default=4
        private const int FirmwareInstallationByteAlignment = 0;

        /// <summary>
        /// The window capacity, memory alignment and byte alignment constants are handed unchanged
        /// to InstallAsync for the AED path only.
        /// </summary>
        private const int FirmwareInstallationWindowCapacity = 1;
        private const int FirmwareInstallationMemoryAlignment = 1; //When swapping, the bootloader writes 0xFF until this memory alignment is matched.
        /// <summary>
        /// Used three ways: converted to 50000 ms for the installer, returned as the Testing
        /// milestone percentage, and used as the ceiling for upload-driven progress. Changing it
        /// moves all three.
        /// </summary>
        private const int FirmwareInstallationEstimatedSwapTimeInSecs = 50;

        private readonly IManikinsService manikinsService;
        private readonly IDialogService dialogService;
        private readonly IPhoneActionService phoneActionService;

        /// <summary>
        /// The current manikin installation, together with the module and state below. The handlers
        /// read them, so they are assigned before subscribing and cleared in the finally blocks.
        /// </summary>
        private FirmwareInstallation firmwareInstallation;
        private FirmwareModule module;
        private MaintenanceOperationState maintenanceOperationState;

        /// <summary>
        /// Holds the reporter of the most recent public call, and every handler reports through it.
        /// </summary>
        private IProgress<UpdatingFirmwareProgress> progress;

        /// <summary>
        /// Non-null only while an AED install runs, and InstallAedPackageAsync uses it as its busy
        /// guard.
        /// </summary>
        private IFirmwareInstaller firmwareInstaller;
        /// <summary>
        /// The last AED installer state and the percentage shown. The state is reused as the label
        /// when upload progress events arrive between state changes.
        /// </summary>
        private EFirmwareInstallationState aedInstallationState;
        private int aedProgressPercentage;

        public FirmwareService(IManikinsService manikinsService, IPhoneActionService phoneActionService, IDialogService dialogService)
        {
            this.manikinsService = manikinsService;
            this.phoneActionService = phoneActionService;
            this.dialogService = dialogService;
        }

        /// <summary>
        /// Returns false for a null device, denied storage permission or a failed AED installation;
        /// a failed manikin installation throws.
        /// </summary>
        public async Task<bool> UpdateFirmwareAsync(ZalrevelDevice device, IProgress<UpdatingFirmwareProgress> progress)
        {
            if (device == null)
                return false;

            this.progress = progress;

            // The permission check sits inside the try, so even a denied permission passes through
            // the finally that clears the installing flag.
            try
            {
                var storagePermissionIsGranted = await phoneActionService.RequestStoragePermissionAsync();
                if (!storagePermissionIsGranted)
                {
                    var message = string.Format(Presentation.Localization.Resources.StoragePermissionPopup_Message_Mask, AppInfo.Name);
                    await dialogService.ShowInfoAsync(Presentation.Localization.Resources.StoragePermissionPopup_Title, message, Presentation.Localization.Resources.Okay, AlertType.Confirm);
                    await phoneActionService.OpenApplicationSettingsAsync();
                    return false;
                }

                // Set only after permission is granted and cleared in the finally, so it stays
                // true exactly while an update runs.
                device.IsFirmwareInstalling = true;

                // AED results pass through as the return value. The manikin path has no result and
                // reaches the final true only if it didn't throw.
                if (device.DeviceFirmwareType == DeviceFirmwareType.Aed)
                    return await UpdateAed(device);
                else
                    await UpdateManikin(device);
            }
            finally
            {
                device.IsFirmwareInstalling = false;
            }

            return true;
        }

        /// <summary>
        /// Returns the downgrade result, so a failed installation yields false.
        /// </summary>
        public async Task<bool> DowngradeFirmwareAsync(ZalrevelDevice device, IProgress<UpdatingFirmwareProgress> progress)
        {
            if (device == null)
                return false;

            this.progress = progress;

            // Unlike the update path, this check sits outside the try, so a denial returns before
            // the installing flag is touched.
            var storagePermissionIsGranted = await phoneActionService.RequestStoragePermissionAsync();
            if (!storagePermissionIsGranted)
            {
                var message = string.Format(Presentation.Localization.Resources.StoragePermissionPopup_Message_Mask, AppInfo.Name);
                await dialogService.ShowInfoAsync(Presentation.Localization.Resources.StoragePermissionPopup_Title, message, Presentation.Localization.Resources.Okay, AlertType.Confirm);
                await phoneActionService.OpenApplicationSettingsAsync();
                return false;
            }

            try
            {
                device.IsFirmwareInstalling = true;

                // An exception from DowngradeAed, such as no previous package being available, is
                // not caught here and propagates after the finally clears the flag.
                if (device.DeviceFirmwareType == DeviceFirmwareType.Aed)
                    return await DowngradeAed(device);

                return await DowngradeManikin(device);
            }
            finally
            {
                device.IsFirmwareInstalling = false;
            }
        }

        /// <summary>
        /// Updates one module per pass for as long as the BLE device reports PreparingForDfu or
        /// PostDfu, relying on each installation to move that state on. A device that lands in DFU
        /// mode ends the loop after the current module.
        /// </summary>
        private async Task UpdateManikin(ZalrevelDevice device)
        {
            while (device.BleDevice.FirmwareUpdateState == Zalrevel.Ble.Constants.Enums.FirmwareUpdateState.PreparingForDfu || device.BleDevice.FirmwareUpdateState == Zalrevel.Ble.Constants.Enums.FirmwareUpdateState.PostDfu)
            {
                try
                {
                    // The device picks the module, and the progress handler reads this field for
                    // the version and module type shown to the user.
                    module = device.BleDevice.GetNextModuleToUpdate();

                    // Wait to stabilize connection before calculating hash and starting the firmware update on the selected manikin
                    await Task.Delay(3000);

                    ////Changing Manikin Firmware
                    progress.Report(new UpdatingFirmwareProgress(0, module?.UpdatePackage?.Version?.ToString(), module?.FirmwareModuleType.ToResource()));

                    // A fresh installation is created per module, and both handlers are attached
                    // before it runs so that no progress or state change is missed.
                    this.firmwareInstallation = FirmwareInstallation.ForModule(this.module);
                    this.firmwareInstallation.StateChanged += OnFirmwareInstallationStateChanged;
                    this.firmwareInstallation.PropertyChanged += OnFirmwareInstallationPropertyChanged;

                    // Starting the installation is followed by awaiting its DFU task, so the loop
                    // doesn't continue until the transfer itself has finished.
                    await device.BleDevice.RunFirmwareInstallationAsync(this.firmwareInstallation);
                    await this.firmwareInstallation.DfuInstallation.Task;

                    // Reconnection is skipped only for a device in DFU mode on iOS; that case is
                    // disconnected further down instead.
                    if (!device.IsInDFUMode || DeviceInfo.Platform != DevicePlatform.iOS)
                    {
                        await manikinsService.ReconnectManikinAsync(device);
                    }

                    // The explicit 100 is the only way the user sees completion, because the
                    // property handler caps live progress at 99.
                    progress.Report(new UpdatingFirmwareProgress(100, module?.UpdatePackage?.Version?.ToString(), module?.FirmwareModuleType.ToResource()));

                    if (device.IsInDFUMode)
                    {
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                            manikinsService.DisconnectDeviceAsync(device, true).Forget();

                        break;
                    }
                }
                finally
                {
                    // Handlers are detached and the field cleared on every pass, even when an
                    // exception ends the loop, so a later installation never reports through a
                    // stale subscription.
                    this.firmwareInstallation.StateChanged -= OnFirmwareInstallationStateChanged;
                    this.firmwareInstallation.PropertyChanged -= OnFirmwareInstallationPropertyChanged;
                    this.firmwareInstallation = null;
                }
            }
        }

        [SuppressMessage("ReSharper", "RedundantCatchClause")]
        private async Task<bool> DowngradeManikin(ZalrevelDevice device)
        {
            try
            {
                // Null means no downgrade package exists for this device type, and the method
                // returns false before subscribing to anything.
                this.firmwareInstallation = GetInstallationForDowngrade(device);
                if (firmwareInstallation == null)
                    return false;

                firmwareInstallation.StateChanged += OnFirmwareInstallationStateChanged;
                firmwareInstallation.PropertyChanged += OnFirmwareInstallationPropertyChanged;

                //Changing Manikin Firmware
                await device.BleDevice.RunFirmwareInstallationAsync(firmwareInstallation);
                await firmwareInstallation.DfuInstallation.Task;

                if (!device.IsInDFUMode || DeviceInfo.Platform != DevicePlatform.iOS)
                {
                    await manikinsService.ReconnectManikinAsync(device);
                }

                // The module field is not assigned on this path, and the null-conditional access
                // lets the report go out even when it is null.
                progress.Report(new UpdatingFirmwareProgress(100, module?.UpdatePackage?.Version?.ToString(), module?.FirmwareModuleType.ToResource()));

                // Same platform split as the update path: in DFU mode on iOS the device is
                // disconnected, without waiting, instead of reconnected.
                if (device.IsInDFUMode && DeviceInfo.Platform == DevicePlatform.iOS)
                    manikinsService.DisconnectDeviceAsync(device, true).Forget();

                return true;
            }
            finally
            {
                // Guarded because the early return for a missing package reaches this block with a
                // null installation.
                if (this.firmwareInstallation != null)
                {
                    this.firmwareInstallation.StateChanged -= OnFirmwareInstallationStateChanged;
                    this.firmwareInstallation.PropertyChanged -= OnFirmwareInstallationPropertyChanged;
                    this.firmwareInstallation = null;
                }
            }
        }

        /// <summary>
        /// Turns the installation's fractional progress into a percentage, for example 0.42 becomes
        /// 42. Values of 99 and 100 are both shown as 99, so 100 appears only from the explicit
        /// completion reports.
        /// </summary>
        private void OnFirmwareInstallationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MaintenanceOperation.Progress))
            {
                // A null installation counts as 0, so an event raised after the finally has
                // cleared the field reports 0.
                var percent = (int)((firmwareInstallation?.Progress ?? 0.0) * 100);
                if (percent >= 99 && percent <= 100)
                {
                    percent = 99;
                }

                progress.Report(new UpdatingFirmwareProgress(percent, this.module?.UpdatePackage?.Version?.ToString(), this.module?.FirmwareModuleType.ToResource()));
            }
        }

        private void OnFirmwareInstallationStateChanged(object sender, MaintenanceOperationState e)
        {
            maintenanceOperationState = e;
        }

        [SuppressMessage("ReSharper", "InvertIf")]
        [SuppressMessage("ReSharper", "RedundantIfElseBlock")]
        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        private FirmwareInstallation GetInstallationForDowngrade(ZalrevelDevice device)
        {
            var assembly = typeof(FirmwareService).Assembly;

            switch (device.DeviceFirmwareType)
            {
                case DeviceFirmwareType.Resusci:
                    var resusciPackage = new FirmwarePackage(assembly, "fw_resusci_family_ble_1_20_0_120.zip");
                    return new FirmwareInstallationOnResusciMain(device.Id, resusciPackage);

                case DeviceFirmwareType.Little:
                    // FirstOrDefault returns null when no previous package fits this device type,
                    // and no installation is returned then.
                    var previousPackage = Zalrevel.Ble.Firmware.LittleManikins.Packages.PreviousToLatestOnes.FirstOrDefault(i => i.CompatibleDeviceTypes.Contains(device.BleDevice.DeviceType));
                    if (previousPackage == null)
                        return null;
                    var littlePackage = new FirmwarePackage(previousPackage.SourceAssembly, previousPackage.ManifestResourceName);
                    return new FirmwareInstallationOnLittle(device.Id, littlePackage);
            }

            return null;
        }

        /// <summary>
        /// Stages the newest AED package to a file, reads it fully into memory, and hands the bytes
        /// to the shared installer routine.
        /// </summary>
        private async Task<bool> UpdateAed(ZalrevelDevice device)
        {
            try
            {
                // Any failure here, including no package being available, is logged and reported
                // as false.
                var package = await Zalrevel.Ble.Firmware.Aeds.Packages.Latest.FirstOrDefault().StageAsync("package.zip");
                // The staged file is copied into a MemoryStream because the installer takes a byte
                // array rather than a stream.
                using (var fileStream = package.OpenRead())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        await fileStream.CopyToAsync(memoryStream);

                        var data = memoryStream.ToArray();
                        return await InstallAedPackageAsync(device, data);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Same flow as UpdateAed but with the first earlier package. There is no catch here, so
        /// staging or read failures reach the caller.
        /// </summary>
        private async Task<bool> DowngradeAed(ZalrevelDevice device)
        {
            var package = await Zalrevel.Ble.Firmware.Aeds.Packages.PreviousToLatestOnes.FirstOrDefault().StageAsync("package.zip");
            using (var fileStream = package.OpenRead())
            using (var memoryStream = new MemoryStream())
            {
                await fileStream.CopyToAsync(memoryStream);
                var data = memoryStream.ToArray();

                return await InstallAedPackageAsync(device, data);
            }
        }

        /// <summary>
        /// Runs the AED installation with the TestAndConfirm mode and the tuning constants. It
        /// returns false when an install is already running, when the install is cancelled, or on
        /// any other exception, which is also logged. A successful install ends with a reconnect if
        /// the device dropped its connection.
        /// </summary>
        private async Task<bool> InstallAedPackageAsync(ZalrevelDevice device, byte[] data)
        {
            // The installer field doubles as a lock, so a concurrent call returns false instead of
            // replacing a running installer.
            if (firmwareInstaller != null)
                return false;

            try
            {
                firmwareInstaller = phoneActionService.GetFirmwareInstaller(device);
                // Subscribing happens after the field is assigned, because the toggle method does
                // nothing while the field is null.
                ToggleSubscribeFromAedFirmwareInstallerEvents(true);

                await firmwareInstaller.InstallAsync(
                    data,
                    EFirmwareInstallationMode.TestAndConfirm,

                    windowCapacity: FirmwareInstallationWindowCapacity, //this is the actual window count
                    memoryAlignment: FirmwareInstallationMemoryAlignment,
                    pipelineDepth: FirmwareInstallationPipelineDepth,
                    byteAlignment: FirmwareInstallationByteAlignment,
                    estimatedSwapTimeInMilliseconds: FirmwareInstallationEstimatedSwapTimeInSecs * 1000
                );
            }
            catch (FirmwareInstallationCancelledException)
            {
                return false;
            }
            catch (Exception e)
            {
                if (e is FirmwareInstallationCancelledException)
                    return false;

                CrashAnalyticsService.Instance.TrackError(e);
                return false;
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so the busy guard is released
                // on every path out of the try.
                CleanupAedFirmwareInstaller();
            }

            // Checked after cleanup because the installer is disconnected in the finally, and the
            // device may also have reset during the swap.
            if (device.State != DeviceState.Connected)
            {
                await manikinsService.ReconnectManikinAsync(device);
            }

            return true;
        }

        /// <summary>
        /// A single switch for attaching or detaching the three installer handlers, so both
        /// directions always cover the same set of events.
        /// </summary>
        private void ToggleSubscribeFromAedFirmwareInstallerEvents(bool subscribeNotUnsubscribe)
        {
            if (firmwareInstaller == null)
                return;

            if (subscribeNotUnsubscribe)
            {
                firmwareInstaller.LogEmitted += OnLogEmitted;
                firmwareInstaller.StateChanged += OnAedFirmwareInstallerStateChanged;
                firmwareInstaller.FirmwareUploadProgressPercentageAndDataThroughputChanged += OnAedFirmwareUploadProgressChanged;
            }
            else
            {
                firmwareInstaller.LogEmitted -= OnLogEmitted;
                firmwareInstaller.StateChanged -= OnAedFirmwareInstallerStateChanged;
                firmwareInstaller.FirmwareUploadProgressPercentageAndDataThroughputChanged -= OnAedFirmwareUploadProgressChanged;
            }
        }

        private static void OnLogEmitted(object sender, LogEmittedEventArgs ea)
        {
            // Installer log lines go to standard error with level, category and resource attached,
            // rather than to the crash analytics service.
            Console.Error.WriteLine($"** McuMgr Firmware Installer [Level={ea.Level}] [Category={ea.Category}] [{ea.Resource}] : {ea.Message}");
        }

        /// <summary>
        /// Handlers are detached before Disconnect, so nothing the installer raises afterwards
        /// reaches the shared reporter. Clearing the field then reopens the busy guard.
        /// </summary>
        private void CleanupAedFirmwareInstaller()
        {
            ToggleSubscribeFromAedFirmwareInstallerEvents(false);
            firmwareInstaller?.Disconnect();
            firmwareInstaller = null;
        }

        /// <summary>
        /// A mapped state jumps the bar to its milestone, for example Confirming to 70. A state
        /// without a milestone keeps the previous percentage while still updating the label.
        /// </summary>
        private void OnAedFirmwareInstallerStateChanged(object sender, StateChangedEventArgs ea)
        {
            aedInstallationState = ea.NewState;
            aedProgressPercentage = GetProgressMilestonePercentageForState(ea.NewState) ?? aedProgressPercentage;

            // AED progress carries an empty version string, because only the manikin path knows a
            // module version.
            progress.Report(new UpdatingFirmwareProgress(aedProgressPercentage, string.Empty, aedInstallationState.ToResource()));
        }

        private void OnAedFirmwareUploadProgressChanged(object sender, FirmwareUploadProgressPercentageAndDataThroughputChangedEventArgs ea)
        {
            // Upload progress only moves the bar while it sits below the Testing milestone of 50.
            // Once the Testing state or a full upload reaches 50, further upload events just
            // re-report the same value.
            if (aedProgressPercentage < FirmwareInstallationEstimatedSwapTimeInSecs)
            {
                // Maps upload progress of 0 to 100 onto the 10 to 50 band, for example 10 +
                // (int)(0.40 × 50) = 30 at half uploaded, and 10 + 40 = 50 when done.
                aedProgressPercentage = UploadingPhaseProgressMilestonePercent + (int)(0.40f * ea.ProgressPercentage);
            }

            progress.Report(new UpdatingFirmwareProgress(aedProgressPercentage, string.Empty, aedInstallationState.ToResource()));
        }

        /// <summary>
        /// The Uploading milestone, which is 10. The cast from the nullable result is valid because
        /// that state is mapped in the switch below.
        /// </summary>
        private static readonly int UploadingPhaseProgressMilestonePercent = (int)GetProgressMilestonePercentageForState(EFirmwareInstallationState.Uploading);

        /// <summary>
        /// Milestones rise in installer order: None 0, Idle 1, Validating 2, Uploading 10, Testing
        /// 50, Confirming 70, Resetting 80 and Complete 100. Null for any other state lets the
        /// caller keep its current percentage.
        /// </summary>
        private static int? GetProgressMilestonePercentageForState(EFirmwareInstallationState state)
        {
            switch (state)
            {
                case EFirmwareInstallationState.None:
                    return 0;

                case EFirmwareInstallationState.Idle:
                    return 1;

                case EFirmwareInstallationState.Validating:
                    return 2;

                case EFirmwareInstallationState.Uploading:
                    return 10;

                case EFirmwareInstallationState.Testing:
                    return FirmwareInstallationEstimatedSwapTimeInSecs;

                case EFirmwareInstallationState.Confirming:
                    return 70;

                case EFirmwareInstallationState.Resetting:
                    return 80;

                case EFirmwareInstallationState.Complete:
                    return 100;

                default:
                    return null;
            }
        }
    }
}
