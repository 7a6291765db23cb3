/*
 * Flashes the main application of a Resusci device over the CAN path. After connecting and
 * authenticating, it asks the device to enter DFU mode for the main application node at CAN
 * library level, then waits one second. It then stages the package, builds a DFU installation for
 * DeviceId, wires its events to the base handlers, starts the installation and awaits it. Unlike
 * the Little flow, it always authenticates and never checks for an existing DFU mode.
 */
using System.Threading.Tasks;
using Zalrevel.Ble.Maintenance;
using Zalrevel.Ble.ServiceDefinitions;
using Zalrevel.Dfu;
using Zalrevel.Dfu.Enums;
using Zalrevel.Dfu.EventArgs;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.Firmware
{
    public class FirmwareInstallationOnResusciCanMain : FirmwareInstallation
    {
        public FirmwareInstallationOnResusciCanMain(string deviceId, FirmwarePackage firmwarePackage) : base(deviceId, firmwarePackage)
        {
            
        }

        public FirmwareInstallationOnResusciCanMain(FirmwareModule firmwareModule) : base(firmwareModule.DeviceId, firmwareModule.UpdatePackage)
        {
            
        }

        public override async Task RunAsync()
        {
#pragma warning disable 8073
            var device = await Scanner.Instance.WaitForDeviceToAppearAsync(DeviceId);
#pragma warning restore 8673
            
            await device.ConnectAsync();
            if (!device.IsConnected)
                throw new System.Exception("Failed to connect!");
            
            // Set before entering DFU mode because that call ends the connection, and set again
            // just before Start.
            device.IgnoreNextUnexpectedDisconnection = true;
            
            await device.AuthenticateIfNeededAsync();
            if (!device.IsAuthenticated)
                throw new System.Exception("Failed to authenticate!");

            await device.EnterDfuModeAsync(CanModuleNodeId.MainApplication, FirmwareLevel.CanLibrary); //NOTE: Will automatically disconnect from device
            
            // Pauses one second between the device leaving for DFU mode and staging and starting
            // the installation.
            await Task.Delay(1000);
            FirmwarePackageFileInfo = await AppFirmwarePackage.StageAsync("package.zip");
            DfuInstallation = GetDfuInstallation(FirmwarePackageFileInfo.FullName);
            DfuInstallation.ErrorOccured += DfuInstallationOnErrorOccured;
            DfuInstallation.ProgressChanged += DfuInstallationOnProgressChanged;
            DfuInstallation.StateChanged += DfuInstallationOnStateChanged;
            State = MaintenanceOperationState.Running;
            
            this.Info(DfuInstallation.ToDebugString());
            
            try
            {
                device.IgnoreNextUnexpectedDisconnection = true;
                DfuInstallation.Start();
                // Awaits the Task property, which resolves to DfuInstallation.Task unless a
                // subclass overrides it.
                await Task;
            }
            catch (System.Exception ex)
            {
                this.Error(ex);
                throw;
            }
            finally
            {
                // Scanning is stopped and restarted whether the DFU task succeeds or fails.
                await Scanner.Instance.StopScanningAsync();
                await Scanner.Instance.StartScanningAsync();
            }
        }
        
        private void DfuInstallationOnErrorOccured(object sender, DfuErrorEventArgs e) => OnDfuError(e.Message, e.Error);
        private void DfuInstallationOnProgressChanged(object sender, DfuProgressChangedEventArgs e) => OnDfuProgress(e.Progress);
        private async void DfuInstallationOnStateChanged(object? sender, DfuState e) => await OnDfuInstallationStateChanged(e);
    }
}
