/*
 * Moves a CPR meter into its bootloader and then flashes it in two phases. The first phase
 * connects and, unless the device already reports DFU mode, authenticates, bonds if needed, sends
 * the log reset and bootloader commands, and disconnects. It then waits up to 10 seconds for a
 * DfuTarg advertisement, which local handlers signal through a TaskCompletionSource. After
 * cleaning up the bond, the connection, the scanner entry and the filter, it waits 10 seconds,
 * finds the device by id or by the DfuTarg name, stages the package and runs the forced DFU
 * installation. Scanning is restarted at the end, whether the installation succeeds or fails.
 */
using System;
using System.Threading.Tasks;
using Zalrevel.Ble.Exceptions;
using Zalrevel.Ble.Helpers;
using Zalrevel.Ble.Maintenance;
using Zalrevel.Ble.ServiceDefinitions;

using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;
using Zalrevel.Dfu;
using Zalrevel.Dfu.Enums;
using Zalrevel.Dfu.EventArgs;

namespace Zalrevel.Ble.Firmware
{
    public class FirmwareInstallationOnCprMeter : FirmwareInstallation
    {
        public FirmwareInstallationOnCprMeter(string deviceId, FirmwarePackage firmwarePackage) : base(deviceId, firmwarePackage)
        { }

        public FirmwareInstallationOnCprMeter(FirmwareModule firmwareModule) : base(firmwareModule.DeviceId, firmwareModule.UpdatePackage)
        { }

        /// <summary>
        /// The first phase's finally runs even when that phase throws, so cleanup and filter
        /// restoration happen before the exception propagates; the 10 second wait and the second
        /// phase run only if the first phase completed.
        /// </summary>
        public override async Task RunAsync()
        {
            // Completed by whichever local handler first sees a DfuTarg name; a timeout while
            // waiting on it is tolerated.
            var deviceAppearedTcs = new TaskCompletionSource();
            var deviceSnapshot = default(Device);
            var device = default(Device);
            // Holds the scanner's previous filter so it can be restored; it stays null if an
            // exception occurs before the filter is replaced, and in that case the filter is left
            // as it is.
            var oldFilter = default(Func<AdvertisementInfo, bool>);
            var isDeviceRequiringPairingFirst = false;
            
            try
            {
#pragma warning disable 8073
                device = await Scanner.Instance.WaitForDeviceToAppearAsync(DeviceId);
#pragma warning restore 8073

                await device.ConnectAsync();
                // Success is judged by IsConnected after the call, not by ConnectAsync returning.
                if (!device.IsConnected)
                    throw new Exception("Failed to connect!");

                // Already in DFU mode: the preparation commands below, authentication and bonding
                // are skipped.
                var isInDfuMode = await device.ReadIsInDfuModeAsync();
                if (isInDfuMode)
                {
                    await device.DisconnectAsync();
                }
                else
                {
                    //when we install firmware on a cpr meter device it will reboot itself after a couple of seconds
                    //we want to disconnect from the device before it goes all offline or else theres a chance that android
                    //might put us into pairing mode although this has not been requested
                    await device.AuthenticateIfNeededAsync();
                    if (!device.IsAuthenticated)
                        throw new Exception("Failed to authenticate!");

                    //NOTE: Yet another workaround for android bonding bugs
                    isDeviceRequiringPairingFirst = await HasOldFirmwareThatRequiresBondingFirst(device);
                    // Pairing is attempted only for old firmware; a false result aborts with the
                    // bonding exception, and the finally below still runs.
                    if (isDeviceRequiringPairingFirst && !await device.PairAsync())
                        throw new CprMeter2DfuUpgradeFailedToCreateBluetoothBondException(DeviceId);
                }

                // Set before the bootloader command and disconnect, so the device object treats
                // the coming link loss as expected.
                device.IgnoreNextUnexpectedDisconnection = true;
                // The local handlers close over deviceSnapshot, so it is assigned before
                // subscribing; unsubscribing in the handlers and in the finally then targets the
                // same instance.
                deviceSnapshot = device;
                deviceSnapshot.AdvertisementInfoReceived += OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared;
                // Three subscriptions watch for the bootloader: advertisement data from the device
                // and from the scanner, both matched on DeviceName, and the scanner's
                // DeviceAppeared, matched on AdvertisedName. The first to see DfuTarg removes all
                // three.
                Scanner.Instance.DeviceAppeared += OnDfuTargDeviceAppeared;
                Scanner.Instance.AdvertisementInfoReceived += OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared;

                if (!isInDfuMode)
                {
                    await device.CprMeterInterface.SendCommandMessageAsync(new CprMeterCommandLogResetCdSeqBuf());
                    await Task.Delay(2000); //NOTE: Give the command some time before you disconnect
                    
                    await device.CprMeterInterface.StopListeningForMessagesAsync();
                    await Task.Delay(2000); //NOTE: Give the stop command some time before you disconnect

                    // A missing service for the bootloader command is only logged, so the flow
                    // still disconnects and waits for DfuTarg.
                    try
                    {
                        await device.CprMeterInterface.SendCommandMessageAsync(new CprMeterCommandBootloaderNordic());
                    }
                    catch (ServiceNotFoundInDeviceException ex)
                    {
                        device.Error($"SendCommandMessageAsync<CprMeterCommandBootloaderNordic> failed", ex);
                    }
                }

                await Task.Delay(1000);
                await device.DisconnectAsync();

                oldFilter = Scanner.Instance.AdvertisementFilter;
                // The replacement filter lets DfuTarg advertisements through while waiting; the
                // previous filter is put back in the outer finally.
                Scanner.Instance.SetZalrevelAdvertisementFilter(includeDfuTargDevices: true, isRealDfuTarg: false);
                try
                {
                    // Waits at most 10,000 ms. A timeout is swallowed and the flow continues,
                    // leaving the later lookup to decide success; any other exception is logged
                    // and rethrown. The inner finally removes all three handlers whether or not
                    // one of them fired.
                    await deviceAppearedTcs.Task.WithTimeoutInMs(10 * 1000);
                }
                catch (TimeoutException)
                {
                    //NOTE: Do not throw here
                }
                catch (Exception ex)
                {
                    this.Error(ex);
                    throw;
                }
                finally
                {
                    deviceSnapshot.AdvertisementInfoReceived -= OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared;
                    Scanner.Instance.DeviceAppeared -= OnDfuTargDeviceAppeared;
                    Scanner.Instance.AdvertisementInfoReceived -= OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared;
                }
            }
            finally
            {
                // Cleanup order: pause, remove the bond that was added for old firmware, pause,
                // disconnect again, clean the scanner's entry for DeviceId, and restore the
                // previous filter if one was saved.
                await Task.Delay(1000);

                if (isDeviceRequiringPairingFirst)
                    await device.UnpairAsync();
                
                if (device != null)
                {
                    await Task.Delay(1000);
                    await device.DisconnectAsync();
                }
                
                Scanner.Instance.Clean(DeviceId);
                if (oldFilter != null)
                {
                    Scanner.Instance.AdvertisementFilter = oldFilter;
                }
            }
            
            await Task.Delay(10 * 1000); //NOTE: Give the device some time before you reconnect!
            
            var deviceAsDfu = default(Device);
            try
            {
                // Looks up the original id first, then any device named DfuTarg regardless of
                // case; if neither is found, the reboot failure exception is thrown. For example,
                // if the bootloader appears under a new id with the name DfuTarg, the second
                // lookup finds it, and its Id is passed to GetDfuInstallation.
                deviceAsDfu = Scanner.Instance.GetDeviceOrDefault(DeviceId) ?? Scanner.Instance.GetDeviceOrDefault(x => string.Equals(x.Name, "DfuTarg", StringComparison.InvariantCultureIgnoreCase));
                if (deviceAsDfu == null)
                {
                    throw new CprMeter2DfuUpgradeFailedToRebootAsDfuTargException();
                }
                
                await Task.Delay(1000);
                await deviceAsDfu.ConnectAsync();
                
                await Task.Delay(5000);
                // The package is staged as package.zip, and its full path is passed to the DFU
                // installation.
                FirmwarePackageFileInfo = await AppFirmwarePackage.StageAsync("package.zip");
                DfuInstallation = GetDfuInstallation(deviceAsDfu.Id, FirmwarePackageFileInfo.FullName);
                DfuInstallation.ForceDfu = true;
                
                DfuInstallation.ErrorOccured += DfuInstallationOnErrorOccured;
                DfuInstallation.StateChanged += DfuInstallationOnStateChanged;
                DfuInstallation.ProgressChanged += DfuInstallationOnProgressChanged;
                // State becomes Running only once the installation exists and its events are
                // wired, just before it starts.
                State = MaintenanceOperationState.Running;
                
                this.Info(DfuInstallation.ToDebugString());
                
                deviceAsDfu.IgnoreNextUnexpectedDisconnection = true;
                DfuInstallation.Start();
                await DfuInstallation.Task;
            }
            catch (Exception ex)
            {
                this.Error(ex);
                throw;
            }
            finally
            {
                // The DFU-mode device is unpaired after every attempt that found it, whether the
                // attempt succeeded or failed.
                if (deviceAsDfu != null)
                {
                    await deviceAsDfu.UnpairAsync();
                }
                
                // DfuInstallation is unset if the failure came before it was created, hence the
                // check before unsubscribing.
                if (DfuInstallation != null)
                {
                    DfuInstallation.ErrorOccured -= DfuInstallationOnErrorOccured;
                    DfuInstallation.StateChanged -= DfuInstallationOnStateChanged;
                    DfuInstallation.ProgressChanged -= DfuInstallationOnProgressChanged;
                }

                // Scanning is stopped and restarted on every exit from the second phase.
                await Scanner.Instance.StopScanningAsync();
                await Scanner.Instance.StartScanningAsync();
            }

            // Matches any advertised name containing DfuTarg, and this match is case-sensitive,
            // unlike the later name lookup. Because completion uses the Try form, a second hit
            // after another handler fired has no further effect.
            void OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared(object sender, AdvertisementInfo ea)
            {
                if (ea.DeviceName?.Contains("DfuTarg") != true)
                    return;

                deviceSnapshot.AdvertisementInfoReceived -= OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared;
                Scanner.Instance.DeviceAppeared -= OnDfuTargDeviceAppeared;
                Scanner.Instance.AdvertisementInfoReceived -= OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared;
                deviceAppearedTcs.TrySetCompleted();
            }

            void OnDfuTargDeviceAppeared(object sender, Device ea)
            {
                if (ea.AdvertisedName?.Contains("DfuTarg") != true)
                    return;

                deviceSnapshot.AdvertisementInfoReceived -= OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared;
                Scanner.Instance.DeviceAppeared -= OnDfuTargDeviceAppeared;
                Scanner.Instance.AdvertisementInfoReceived -= OnDfuTargDeviceSeenVialegacyZalrevelMechanismAppeared;
                deviceAppearedTcs.TrySetCompleted();
            }
        }

        //NOTE: Workaround for android bonding issues on devices with old firmware
        private static async Task<bool> HasOldFirmwareThatRequiresBondingFirst(IDevice device)
        {
            // Reads the software revision only when none is cached; if it is still null
            // afterwards, the method throws.
            if (device.SoftwareRevision == null)
            {
                await device.ReadSoftwareRevisionAsync();
            }
            
            var currentVersion = device.SoftwareRevision;
            if (currentVersion == null)
                throw new Exception($"Failed to read firmware version on CprMeter2 '{device.Id}'");
            
            // Only the first two components are compared. For example, 1.2.7 becomes 1.2, which is
            // not above 1.2, so the result is true; 1.3.0 becomes 1.3, so the result is false.
            var normalizedCurrentVersion = Version.Parse(currentVersion.ToString(2));
            return normalizedCurrentVersion <= Version.Parse("1.2");
        }
        
        /// <summary>
        /// These are named methods rather than lambdas, so the same delegates can be removed in the
        /// finally.
        /// </summary>
        private void DfuInstallationOnErrorOccured(object sender, DfuErrorEventArgs ea) => OnDfuError(ea.Message, ea.Error);
        private void DfuInstallationOnProgressChanged(object sender, DfuProgressChangedEventArgs ea) => OnDfuProgress(ea.Progress);
        private async void DfuInstallationOnStateChanged(object? sender, DfuState ea) => await OnDfuInstallationStateChanged(ea);
    }
}
