/*
 * Flashes a Little-family device through DFU. It waits for the device to appear and connects; it
 * then authenticates unless the device already reports DFU mode, in which case it disconnects
 * instead. Next it stages the package, builds a DFU installation for DeviceId, wires its events to
 * the base handlers, marks the operation Running, starts the installation and awaits it.
 */
using System.Threading.Tasks;
using Zalrevel.Ble.Maintenance;
using Zalrevel.Dfu;
using Zalrevel.Dfu.Enums;
using Zalrevel.Dfu.EventArgs;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.Firmware
{
    public class FirmwareInstallationOnLittle : FirmwareInstallation
    {
        public FirmwareInstallationOnLittle(string deviceId, FirmwarePackage firmwarePackage) : base(deviceId, firmwarePackage)
        { }

        public FirmwareInstallationOnLittle(FirmwareModule firmwareModule) : base(firmwareModule.DeviceId, firmwareModule.UpdatePackage)
        { }

        public override async Task RunAsync()
        {
#pragma warning disable 8073
            var device = await Scanner.Instance.WaitForDeviceToAppearAsync(DeviceId);
#pragma warning restore 8673
            
            await device.ConnectAsync();
            if (!device.IsConnected)
                throw new System.Exception("Failed to connect!");

            // The returned value is ignored; the branch below reads the refreshed IsInDfuMode
            // property instead.
            await device.ReadIsInDfuModeAsync();
            if (!device.IsInDfuMode) //No need to authenticate when already in DFU mode
            {
                await device.AuthenticateIfNeededAsync();
                if (!device.IsAuthenticated)
                    throw new System.Exception("Failed to authenticate!");
            }
            else
            {
                await device.DisconnectAsync();
            }

            // Set before DFU starts, so the link loss during the update is treated as expected.
            device.IgnoreNextUnexpectedDisconnection = true;
            FirmwarePackageFileInfo = await AppFirmwarePackage.StageAsync("package.zip");
            DfuInstallation = GetDfuInstallation(FirmwarePackageFileInfo.FullName);
            DfuInstallation.ErrorOccured += DfuInstallationOnErrorOccured;
            DfuInstallation.ProgressChanged += DfuInstallationOnProgressChanged;
            DfuInstallation.StateChanged += DfuInstallationOnStateChanged;
            State = MaintenanceOperationState.Running;
            
            this.Info(DfuInstallation.ToDebugString());
            
            // Failures of the DFU task are logged and rethrown, and scanning is restarted either
            // way; failures earlier in the method, such as connecting, authenticating or staging,
            // leave scanning untouched.
            try
            {
                DfuInstallation.Start();
                await DfuInstallation.Task;
            }
            catch (System.Exception ex)
            {
                this.Error(ex);
                throw;
            }
            finally
            {
                await Scanner.Instance.StopScanningAsync();
                await Scanner.Instance.StartScanningAsync();
            }
        }
        
        private void DfuInstallationOnErrorOccured(object sender, DfuErrorEventArgs e) => OnDfuError(e.Message, e.Error);
        private void DfuInstallationOnProgressChanged(object sender, DfuProgressChangedEventArgs e) => OnDfuProgress(e.Progress);
        private async void DfuInstallationOnStateChanged(object? sender, DfuState e) => await OnDfuInstallationStateChanged(e);
    }
}
