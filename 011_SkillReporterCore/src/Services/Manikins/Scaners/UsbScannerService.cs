/*
 * Keeps a list of manikin devices in step with what the shared USB `Scanner` singleton reports,
 * and passes per-device requests through to each device's `UsbDevice`. The constructor resolves
 * its dependencies from the MvvmCross container and subscribes to the scanner's appear and
 * disappear events, which add to and remove from `ScannedDevices`. After a scan starts,
 * `GetNewScannedDevices` reconciles that same list against a filtered snapshot. Connect, battery,
 * serial and rename failures are sent to crash analytics and returned as false, null or a fallback
 * value instead of being thrown. Devices that disappear are also announced through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Helpers.Exceptions;
using Zalrevel.Usb;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.Commands;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using JsonEvents.CPREvents.DataModel;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Manikins.Scaners
{
	public class UsbScannerService : IScannerService
    {
        #region Fields

        private readonly ICrashAnalyticsService analyticsService;
		private readonly IMvxMessenger mvxMessenger;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly ISettingService settingService;

        #endregion
        #region Properties
        /// <summary>
        /// Reads the shared singleton, so a scan started elsewhere also counts as running.
        /// </summary>
        public bool IsRunning => Scanner.Instance.IsRunning;
        /// <summary>
        /// Written by both the scanner event handlers and `GetNewScannedDevices`, which treat
        /// entries with the same `UsbDevice.Id` as duplicates.
        /// </summary>
        public List<ZalrevelDevice> ScannedDevices { get; } = new List<ZalrevelDevice>();
        public bool IsInDFUMode { get; set; }

        #endregion
        /// <summary>
        /// Every instance attaches its own handlers to the singleton's events.
        /// </summary>
        public UsbScannerService()
        {
			Mvx.IoCProvider.TryResolve(out analyticsService);
			Mvx.IoCProvider.TryResolve(out mvxMessenger);
            Mvx.IoCProvider.TryResolve(out runtimeValuesService);
            Mvx.IoCProvider.TryResolve(out settingService);
            Scanner.Instance.DeviceAppeared += DeviceAppeared;
            Scanner.Instance.DeviceDisappeared += DeviceDisappeared;
        }
        #region Methodss

        public async Task StartSearchingDevicesAsync()
        {
            try
            {
                // The early return means configuration and filter setup happen only when no scan
                // is already running.
                if (Scanner.Instance.IsRunning)
                    return;

                ConfigureDeviceManager();

                Zalrevel.Helpers.Logging.Flags.SetFlags(LoggingFlags.Defaults);
                Scanner.Instance.SetZalrevelDeviceInformationFilter();
                // Errors from starting the scan are tracked in the catch below and not passed to
                // the caller.
                await Scanner.Instance.StartScanningForDevicesAsync();

                // Called only to sync `ScannedDevices`; its return value is discarded.
                GetNewScannedDevices();
            }
            catch (Exception ex)
            {
                analyticsService.TrackError(ex);
            }
        }

        public Task StopSearchingDevicesAsync()
        {
            try
            {
                // The try catches only synchronous throws. A fault inside the returned stop task
                // still reaches the caller's await.
                return Scanner.Instance.IsRunning ? Scanner.Instance.StopScanningForDevicesAsync() : Task.CompletedTask;
            }
            catch (Exception ex)
            {
                analyticsService.TrackError(ex);

                return Task.CompletedTask;
            }
        }
        public async Task<bool> ConnectDeviceAsync(ZalrevelDevice device)
        {
            try
            {
                // The device is sent to the idle state, then awaited as ready with a 10000 timeout
                // before its family type is set.
                await device.UsbDevice.WriteAsync(new CmdEnterIdleState());
                await device.UsbDevice.WaitForIsReadyAsync(10000);

                ((ManikinDevice) device).FamilyType = device.UsbDevice.DeviceType.ToManikinFamily();

                return true;
            }
            catch (Exception ex)
            {
                analyticsService.TrackError(ex);
                // Also reports through `AnalyticProvider`, including the full exception text.
                AnalyticProvider.TrackManikinConnectionError("Manikin Connection", "Manikin connection failed due...", ex.ToString());
                return false;
            }
        }

        public async Task WaitForDeviceToAppearAsync(ZalrevelDevice zalrevelDevice)
        {
            // If a matching device is found, only `ManikinDevice` instances are rebound to it. A
            // null result leaves the device unchanged.
            var awaitedDevice = await Scanner.Instance.WaitForDeviceToAppearAsync(zalrevelDevice.Id, -1);

            if (awaitedDevice != null)
            {
                if (zalrevelDevice is ManikinDevice manikin)
                {
                    manikin.SetDevice(awaitedDevice);
                }
            }
        }

        /// <summary>
        /// Completes immediately without sending any command to the device.
        /// </summary>
        public Task DisconnectDeviceAsync(ZalrevelDevice device)
        {
            var isDeviceExist = ScannedDevices.FirstOrDefault(i => i.UsbDevice?.Id == device?.UsbDevice?.Id) != null;
            return isDeviceExist ? Task.CompletedTask : Task.CompletedTask;
        }

        public Task<DeviceBatteryState> GetBatteryStateAsync(ZalrevelDevice device)
        {
            try
            {
                // The percent value is scaled by 100, so a reading of 0.42 becomes 42 before it is
                // mapped to a battery state.
                var batteryLevel = device.UsbDevice.BatteryLevelPercent * 100;
                device.BatteryState = device.UsbDevice.ToManikinBatteryState(batteryLevel);
                return Task.FromResult(device.BatteryState);
            }
            catch (Exception ex)
            {
                analyticsService.TrackError(ex);
                // Any failure reports `Critical` and leaves `device.BatteryState` as it was.
                return Task.FromResult(DeviceBatteryState.Critical);
            }
        }

        public void ConfigureDeviceManager()
        {
            // Both global exception sources feed the same handler, which forwards them to crash
            // analytics.
            CurrentDomainFirstChanceException.Received += CurrentDomainFirstChanceExceptionReceived;
            TaskSchedulerUnobservedTaskException.Received += CurrentDomainFirstChanceExceptionReceived;
        }

        public IEnumerable<ZalrevelDevice> GetNewScannedDevices()
        {
            try
            {
                // Takes a snapshot limited by `DevicesFilter`. Example: if {A,B} is tracked and
                // the scanner reports {B,C}, A is removed, C is added and [C] is returned.
                var scannedDevices = Scanner.Instance.GetDevices(DevicesFilter);
                var myDevices = ScannedDevices.Select(m => m.UsbDevice);
                // `Except` compares `Device` objects by their default equality, not by `Id`.
                var newDevices = scannedDevices.Except(myDevices).ToList();

                // Evaluated before any removal, because `myDevices` is a lazy projection over the
                // list that the loop below changes.
                var removeDevices = myDevices.Except(scannedDevices).ToList();
                if (removeDevices.Any())
                {
                    // `ToList` copies the matches first, so entries can be removed from
                    // `ScannedDevices` without enumerating it at the same time.
                    foreach (var zalrevelDevice in ScannedDevices.Where(m => removeDevices.Contains(m.UsbDevice)).ToList())
                    {
                        ScannedDevices.Remove(zalrevelDevice);
                     }
                }

                if (newDevices.Any())
                {
                    var devices = new List<ZalrevelDevice>();

                    foreach (var device in newDevices)
                    {
                        // Skips any device whose `Id` is already tracked, even if it is a
                        // different `Device` object.
                        if (ScannedDevices.Any(i => i.UsbDevice.Id == device.Id))
                            continue;

                        var newDevice = new ManikinDevice(device);
                        ScannedDevices.Add(newDevice);
                        devices.Add(newDevice);
                    }

                    return devices;
                }
            }
            catch (Exception ex)
            {
                analyticsService.TrackError(ex);
            }

            // Returns null both when nothing new was found and after an error, so callers must
            // handle null.
            return null;
        }

        public async Task<ManikinInfo> GetManikinInfoAsync(DeviceModel data)
        {
            // Name and type are read outside the try, so failures there propagate. A failed serial
            // read only leaves the serial number unset.
            var manikinInfo = new ManikinInfo
            {
                ManikinName = data.Device.UsbDevice.Name,
                ManikinType = data.Device.UsbDevice.DeviceType.ToString()
            };

            try
            {
                manikinInfo.ManikinSerialNumber = await GetSerialNumberAsync(data.Device);
            }
            catch (Exception ex)
            {
                analyticsService.TrackError(ex);
            }

            return manikinInfo;
        }

        public Task<DeviceInfo> GetDeviceInfoAsync(ManikinDevice device)
        {
            // Returns an empty `DeviceInfo` without querying the device.
            return Task.FromResult(new DeviceInfo());
        }

        public Task<ManikinLifeTimeData> GetManikinLifeTimeInfoAsync(DeviceModel data)
        {
            try
            {
                // Overflow or a missing `DeviceInfo` in these conversions makes the task's result
                // null. The power button count is always 0.
                var manikinLifeTimeData = new ManikinLifeTimeData
                {
                    TotalNumberOfCompressions = Convert.ToInt32(data.DeviceInfo.TotalComperssions),
                    TotalNumberOfVentilations = Convert.ToInt32(data.DeviceInfo.TotalVentilations),
                    NumberOfPowerButtonPressEvents = 0,
                };

                return Task.FromResult(manikinLifeTimeData);
            }
            catch
            {
                return Task.FromResult<ManikinLifeTimeData>(null);
            }
        }

        public async Task<string> GetSerialNumberAsync(ZalrevelDevice device)
        {
            // Serves the cached serial number. A null or empty value triggers a read from the
            // device, and errors from that read propagate.
            if (!string.IsNullOrEmpty(device.SerialNumber))
                return device.SerialNumber;

            device.SerialNumber = await device.UsbDevice.ReadSerialNumberAsync();

            return device.SerialNumber;
        }

        public async Task<bool> RenameMinikinAsync(ZalrevelDevice device, string name)
        {
            try
            {
                await device.UsbDevice.RenameAsync(name);

                return true;
            }
            catch (Exception ex)
            {
                // Uses the static `CrashAnalyticsService` instance instead of the injected
                // `analyticsService`.
                Services.Analytics.CrashAnalyticsService.Instance.TrackError(ex);

                return false;
            }
        }
        #endregion
        #region EventHandlers

        void DeviceAppeared(object sender, Device device)
        {
            // Duplicates are checked by `Id`. Devices added here are not passed through
            // `DevicesFilter` and are marked `Available`.
            if (ScannedDevices.FirstOrDefault(i => i.UsbDevice.Id == device.Id) != null)
                return;

            ScannedDevices.Add(new ManikinDevice(device) { State = DeviceState.Available });
        }

        void DeviceDisappeared(object sender, Device e)
        {
            var deviceToRemove = ScannedDevices.FirstOrDefault(i => i.UsbDevice.Id == e.Id);
            if (deviceToRemove == null)
                return;

            ScannedDevices.Remove(deviceToRemove);
			// Published only after a tracked device has been removed. Untracked ones return above
			// without a message.
			mvxMessenger.Publish(new DeviceDisappearedMessage(this, deviceToRemove));
		}

        bool DevicesFilter(Device device)
        {
            // Free users (a null `IsFreeUser` counts as not free) and learner users also exclude
            // the two AEDU1000 types. Everyone else gets any device with a known manikin family.
            if (settingService.IsFreeUser.GetValueOrDefault() || settingService.IsLearnerUser)
            {
                return device.DeviceType.ToManikinFamily() != ManikinFamilyType.Unknown &&
                       device.DeviceType != ZalrevelDeviceType.AEDU1000Simulator &&
                       device.DeviceType != ZalrevelDeviceType.AEDU1000Trainer;
            }

            return device.DeviceType.ToManikinFamily() != ManikinFamilyType.Unknown;
        }

        void CurrentDomainFirstChanceExceptionReceived(object sender, Exception e)
        {
            analyticsService.TrackError(e);
        }
        #endregion
    }
}
