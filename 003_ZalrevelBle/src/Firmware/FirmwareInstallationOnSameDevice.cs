using System.Threading.Tasks;
using Zalrevel.Ble.Maintenance;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.Firmware
{
    /// <summary>
    /// Shared by the Shocklink, Resusci main and Resusci CAN module installations: connects,
    /// authenticates, disconnects, then runs DFU with the staged package against the same device id.
    /// </summary>
    public abstract class FirmwareInstallationOnSameDevice : FirmwareInstallation
    {
        protected FirmwareInstallationOnSameDevice(string deviceId, FirmwarePackage firmwarePackage) : base(deviceId, firmwarePackage)
        { }

        protected FirmwareInstallationOnSameDevice(FirmwareModule firmwareModule) : this(firmwareModule.DeviceId, firmwareModule.UpdatePackage)
        { }

        public override async Task RunAsync()
        {
            // Returns at once if the device is already known, otherwise waits for its first
            // advertisement.
            var device = await Scanner.Instance.WaitForDeviceToAppearAsync(DeviceId);
            await device.ConnectAsync();
            if (!device.IsConnected)
                throw new System.Exception("Failed to connect!");

            await device.AuthenticateIfNeededAsync();
            // Set before the disconnect that it is meant to cover, not after it.
            device.IgnoreNextUnexpectedDisconnection = true;
            await device.DisconnectAsync();

            // Staging happens after the disconnect, so a failure here leaves State at NotStarted,
            // and the exception reaches the caller.
            FirmwarePackageFileInfo = await AppFirmwarePackage.StageAsync("package.zip");
            DfuInstallation = GetDfuInstallation(FirmwarePackageFileInfo.FullName);
            // Handlers are attached before Start so that no early error, progress or state event
            // is missed.
            DfuInstallation.ErrorOccured += (s, e) => OnDfuError(e.Message, e.Error);
            DfuInstallation.ProgressChanged += (s, e) => OnDfuProgress(e.Progress);
            DfuInstallation.StateChanged += async (s, e) => await OnDfuInstallationStateChanged(e);
            State = MaintenanceOperationState.Running;
            this.Info(DfuInstallation.ToDebugString());

            try
            {
                DfuInstallation.Start();
                await DfuInstallation.Task;
            }
            finally
            {
                // Runs whether DFU succeeds or throws. The stop comes first because
                // StartScanningAsync returns at once while the scanner is running.
                await Scanner.Instance.StopScanningAsync();
                await Scanner.Instance.StartScanningAsync();
            }
        }
    }
}
