/*
 * Wraps the process-wide Zalrevel.Ble scanner to find, list, connect and query Bluetooth training
 * devices (manikins and AEDs). StartSearchingDevicesAsync stops any running scan, applies scanner
 * configuration and starts again; callers then poll GetNewScannedDevices, which compares the
 * scanner's filtered device list with ScannedDevices, wraps new entries as AedDevice or
 * ManikinDevice and drops vanished ones. Scanner events also prune ScannedDevices and publish
 * DeviceDisappearedMessage through the messenger. Connect and disconnect both wait on one
 * single-slot semaphore, and a successful connect authenticates and reads firmware details. The
 * info methods read device characteristics into DeviceInfo, ManikinInfo and ManikinLifeTimeData,
 * and GetManikinLifeTimeInfoAsync refreshes DeviceInfo first through UpdateDeviceInfoAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JsonEvents.CPREvents.DataModel;
using Zalrevel.Ble;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Manikins.Scaners
{
    /// <summary>
    /// Bluetooth scanner service for finding and connecting devices.
    /// </summary>
    public class BleScannerService : IScannerService
    {
        /// <summary>
        /// Shared by ConnectDeviceAsync and DisconnectDeviceAsync; with initial and maximum count
        /// 1, a second caller waits until the first releases it.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim;
        /// <summary>
        /// 60 seconds, the longest connect or disconnect will wait for the semaphore.
        /// </summary>
        private const int SyncTimeoutInMilliseconds = 60000;
        /// <summary>
        /// Used only in ConfigureDeviceManager, where it becomes the library's
        /// IdleTimeoutInMilliseconds.
        /// </summary>
        private const int ConnectTimeoutInMilliseconds = 15000;
        /// <summary>
        /// Holds the wrappers this service knows about; GetNewScannedDevices adds and removes
        /// entries, and the disappearance and unexpected-disconnection handlers remove them too.
        /// </summary>
        public List<ZalrevelDevice> ScannedDevices { get; } = new List<ZalrevelDevice>();
        
        /// <summary>
        /// These five services are filled by TryResolve in the constructor; a failed resolve leaves
        /// the field null.
        /// </summary>
        private readonly ICrashAnalyticsService analyticsService;
        private readonly IMvxMessenger mvxMessenger;
        private readonly IManikinsService manikinsService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly ISettingService settingService;
        
        /// <summary>
        /// Returns the devices that are connected.
        /// </summary>
        public MvvmCross.ViewModels.MvxObservableCollection<ZalrevelDevice> ConnectedDevices => ScannedDevices?.Where(d => d.State == DeviceState.Connected).ToMvxObservableCollection();

        /// <summary>
        /// Reads straight from the scanner singleton, so it also reflects scans started or stopped
        /// outside this class.
        /// </summary>
        public bool IsRunning => Zalrevel.Ble.Scanner.Instance.IsRunning;

        /// <summary>
        /// Set to the device being connected only while ConnectDeviceAsync holds the semaphore, and
        /// reset to null in its finally block.
        /// </summary>
        private ZalrevelDevice connectingDevice;
        private bool isInDFUMode;

        /// <summary>
        /// The setter pushes the value into the scanner's advertisement filter; a later
        /// StartSearchingDevicesAsync reapplies the filter as (false, true) through
        /// ConfigureDeviceManager without changing this field.
        /// </summary>
        public bool IsInDFUMode
        {
            get => isInDFUMode;
            set
            {
                // The filter is changed on the scanner before the backing field is stored.
                Zalrevel.Ble.Scanner.Instance.SetZalrevelAdvertisementFilter(value, false);
                isInDFUMode = value;
            }
        }

        /// <summary>
        /// Constructor for the <see cref="BleScannerService"/> class.
        /// </summary>
        public BleScannerService()
        {
            // One slot, so connect and disconnect operations queue behind each other.
            semaphoreSlim = new SemaphoreSlim(1, 1);
            // Resolve the needed services
            Mvx.IoCProvider.TryResolve(out analyticsService);
            Mvx.IoCProvider.TryResolve(out mvxMessenger);
            Mvx.IoCProvider.TryResolve(out manikinsService);
            Mvx.IoCProvider.TryResolve(out runtimeValuesService);
            Mvx.IoCProvider.TryResolve(out settingService);

            // Handlers attach to the singleton scanner, so each constructed instance of this
            // service receives these events.
            Zalrevel.Ble.Scanner.Instance.DeviceDisconnected += OnInstanceDeviceDisconnected;
            Zalrevel.Ble.Scanner.Instance.DeviceDisappeared += OnInstanceDeviceDisappeared;
            Zalrevel.Ble.Scanner.Instance.UnexpectedDisconnection += OnInstanceUnexpectedDisconnection;
            Zalrevel.Ble.Scanner.Instance.BluetoothError += OnInstanceBluetoothError;
        }

        /// <summary>
        /// Method that starts scanning for new devices.
        /// </summary>
        public async Task StartSearchingDevicesAsync()
        {
            try
            {
                // Keeps stopping and rechecking every 500 ms until the scanner reports it is no
                // longer running, so the new scan never starts on top of an old one.
                while (Zalrevel.Ble.Scanner.Instance.IsRunning)
                {
                    await Zalrevel.Ble.Scanner.Instance.StopScanningAsync();                    
                    await Task.Delay(500);
                }
                
                // Configuration is reapplied before every scan start.
                ConfigureDeviceManager();                
                await Zalrevel.Ble.Scanner.Instance.StartScanningAsync();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller's task completes normally even
                // when scanning did not start.
                analyticsService.TrackError(e);
            }
        }

        /// <summary>
        /// Stops scanning for new devices.
        /// </summary>
        public Task StopSearchingDevicesAsync() 
        {
            try
            {
                // When not running, nothing is stopped and a completed task is returned.
                if (Zalrevel.Ble.Scanner.Instance.IsRunning)
                {
                    // The library's task is returned unawaited: exceptions thrown synchronously
                    // are caught below, but a fault inside the returned task reaches the caller
                    // that awaits it.
                    return Zalrevel.Ble.Scanner.Instance.StopScanningAsync();
                }
            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
            }
            
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Try to connect to a <see cref="device"/>.
        /// </summary>
        /// <param name="device">The device to connect to.</param>
        /// <returns>Returns a boolean value to see if the device is connected.</returns>
        public async Task<bool> ConnectDeviceAsync(ZalrevelDevice device)
        {
            // Stays false unless ConnectAsync reports success.
            var result = false;
            // Tracks whether the semaphore was taken, so finally releases only what was acquired.
            var acquired = false;
            try
            {
                // If the semaphore is not acquired within 60 seconds, the connect gives up and
                // returns false without releasing it.
                acquired = await semaphoreSlim.WaitAsync(TimeSpan.FromMilliseconds(SyncTimeoutInMilliseconds));
                if (!acquired)
                {
                    return false;
                }

                this.connectingDevice = device;
                // The library reports connection success as a bool instead of throwing on a plain
                // failure.
                result = await device.BleDevice.ConnectAsync();
                if (result)
                {
                    // HandleConnectedDevice logs and swallows its own errors, so a failed
                    // authentication or firmware read still leaves the result true.
                    await HandleConnectedDevice(device.BleDevice);
                }
                
                return result;
            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
                // Besides the crash log, a connection-failure event with the full exception text
                // goes to AnalyticProvider.
                AnalyticProvider.TrackManikinConnectionError(
                    "Manikin Connection",
                    "Manikin connection failed due...",
                    e.ToString());
                return false;
            }
            finally
            {
                // The connecting device is cleared and the semaphore released on every path where
                // it was acquired, including failures.
                if (acquired)
                {
                    this.connectingDevice = null;
                    semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Waits for the scanner to report the device again and rebinds the wrapper to it. A
        /// DFU-mode device that is not an AED is looked up under GetDecrementedDeviceId; if that
        /// returns null, nothing is awaited and the wrapper is left untouched.
        /// </summary>
        public async Task WaitForDeviceToAppearAsync(ZalrevelDevice zalrevelDevice)
        {
            Zalrevel.Ble.Device d = null;
            if (zalrevelDevice.IsInDFUMode &&
                zalrevelDevice.DeviceFirmwareType != DeviceFirmwareType.Aed)
            {
                var decrementedId = zalrevelDevice.GetDecrementedDeviceId();
                if (decrementedId != null)
                {
                    d = await Zalrevel.Ble.Scanner.Instance.WaitForDeviceToAppearAsync(decrementedId);
                }
            }
            else
            {
                d = await Zalrevel.Ble.Scanner.Instance.WaitForDeviceToAppearAsync(zalrevelDevice.Id);
            }

            // When no device appears, the wrapper keeps its previous BleDevice.
            if (d != null)
            {
                zalrevelDevice.SetDevice(d);
                if (zalrevelDevice.IsInDFUMode)
                {
                    // For DFU-mode devices the scanner's entry under the wrapper's Id is cleaned
                    // after rebinding.
                    Zalrevel.Ble.Scanner.Instance.Clean(zalrevelDevice.Id);
                }
            }
        }

        /// <summary>
        /// Disconnects the wrapped BLE device, logging rather than throwing any error.
        /// </summary>
        public async Task DisconnectDeviceAsync(ZalrevelDevice device)
        {
            var acquired = false;
            try
            {
                // After 60 seconds without the semaphore the disconnect still runs, so the user's
                // disconnect is not lost; Release in finally runs only if the wait succeeded.
                acquired = await semaphoreSlim.WaitAsync(TimeSpan.FromMilliseconds(SyncTimeoutInMilliseconds));
                // A null BleDevice yields a completed task, so the call does nothing for devices
                // never bound.
                await (device.BleDevice?.DisconnectAsync() ?? Task.CompletedTask);
            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
            }
            finally
            {
                if (acquired)
                {
                    semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Reads battery level, retrying once after 10 seconds when the first reading is negative;
        /// a still-negative second reading is passed on as it is.
        /// </summary>
        public async Task<DeviceBatteryState> GetBatteryStateAsync(ZalrevelDevice device)
        {
            var batteryLevel = await device.BleDevice.ReadBatteryLevelAsync();
            if (batteryLevel < 0)
            {
                await Task.Delay(TimeSpan.FromSeconds(10));
                batteryLevel = await device.BleDevice.ReadBatteryLevelAsync();
            }

            // The level is scaled by 100 before conversion, and the converted state is cached on
            // device.BatteryState as well as returned.
            device.BatteryState = device.BleDevice.ToManikinBatteryState(batteryLevel * 100);
            return device.BatteryState;
        }
        
        /// <summary>
        /// Syncs ScannedDevices with the scanner's filtered list and returns only the wrappers
        /// added in this call; it returns null, not an empty list, when nothing is new or on error.
        /// Example: scanner has {A, B}, ScannedDevices wraps {B, C}: A becomes new, C is removed
        /// unless its firmware is installing, and the result is [A].
        /// </summary>
        public IEnumerable<ZalrevelDevice> GetNewScannedDevices()
        {
            try
            {
                // DevicesFilter hides device types from free users before any comparison.
                var scannedDevices = Zalrevel.Ble.Scanner.Instance.GetDevices(DevicesFilter);
                // A deferred query over ScannedDevices; the ToList calls below materialize both
                // differences before the list is modified.
                var availableDevices = ScannedDevices.Select(m => m.BleDevice);
                // Except compares Device objects by the type's equality, and ToList keeps the
                // result fixed before ScannedDevices changes.
                var newDevices = scannedDevices.Except(availableDevices).ToList();
                var removeDevices = availableDevices.Except(scannedDevices).ToList();
                if (removeDevices.Any())
                {
                    // Copied with ToList because Remove changes the list being enumerated; devices
                    // with firmware installing stay even if the scanner no longer lists them.
                    foreach (var device in ScannedDevices.Where(m => removeDevices.Contains(m.BleDevice) && !m.IsFirmwareInstalling).ToList())
                    {
                        ScannedDevices.Remove(device);
                    }
                }

                if (newDevices.Any())
                {
                    var returnList = new List<ZalrevelDevice>();
                    foreach (var device in newDevices)
                    {
                        // The device's type decides the wrapper: AED firmware gives AedDevice,
                        // every other type gives ManikinDevice.
                        if (device.DeviceType.ToDeviceFirmware() == DeviceFirmwareType.Aed)
                        {
                            returnList.Add(new AedDevice(device));
                        }
                        else
                        {
                            returnList.Add(new ManikinDevice(device));
                        }
                    }
                    
                    // New wrappers are stored before returning, so the next call does not report
                    // them again.
                    ScannedDevices.AddRange(returnList);
                    
                    return returnList;
                }

            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
            }

            return null;
        }

        /// <summary>
        /// Builds a ManikinInfo from the wrapped device; any exception, such as a missing
        /// advertisement, is logged and null is returned.
        /// </summary>
        public async Task<ManikinInfo> GetManikinInfoAsync(DeviceModel data)
        {
            try
            {
                return new ManikinInfo
                {
                    ManikinName = data.Device.BleDevice.Name,
                    ManikinType = data.Device.BleDevice.DeviceType.ToString(),
                    ManikinSerialNumber = await GetSerialNumberAsync(data.Device),
                    ManikinMacAddress = data.Device.BleDevice.AdvertisementInfo.BluetoothAddress
                };
            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
            }

            return null;
        }

        /// <summary>
        /// Each guideline characteristic is read only if the device exposes it; absent ones keep
        /// DeviceInfo's defaults. A null BleDevice returns an empty DeviceInfo, and there is no
        /// try/catch, so read errors reach the caller.
        /// </summary>
        public async Task<DeviceInfo> GetDeviceInfoAsync(ManikinDevice manikin)
        {
            var info = new DeviceInfo();
            if (manikin.BleDevice != null)
            {
                info.ManikinName = manikin.BleDevice.Name;
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionCount.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.CompressionCountGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionCount.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionDepth.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.CompressionDepthGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionDepth.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionDetection.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.CompressionDetectionGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionDetection.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionRate.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.CompressionRateGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionRate.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionInactivity.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.CompressionInactivityGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionInactivity.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionRelease.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.CompressionReleaseGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionRelease.ReadAsync(manikin.BleDevice);
                }
                
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.VentilationRate.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.VentilationRateGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.VentilationRate.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.VentilationInflationTime.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.VentilationInflationTimeGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.VentilationInflationTime.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.VentilationVolume.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.VentilationVolumeGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.VentilationVolume.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.VentilationCount.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.VentilationCountGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.VentilationCount.ReadAsync(manikin.BleDevice);
                }
                if (await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.PreVentilationGuideline.HasCharacteristicAsync(manikin.BleDevice))
                {
                    info.PreVentilationGuideline = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.PreVentilationGuideline.ReadAsync(manikin.BleDevice);
                }

                // Versions are picked by firmware module type; each is null when the module list
                // or matching module is missing.
                var firmwareVersion = manikin.BleDevice.FirmwareModules?.FirstOrDefault(m => m.FirmwareModuleType == Zalrevel.Ble.Constants.Enums.FirmwareModuleType.Application)?.Version?.ToString();
                var bleVersion = manikin.BleDevice.FirmwareModules?.FirstOrDefault(m => m.FirmwareModuleType == Zalrevel.Ble.Constants.Enums.FirmwareModuleType.Ble)?.Version?.ToString();
                
                info.FirmwareMainVersion = firmwareVersion;
                info.FirmwareBleVersion = bleVersion;
                // The serial number comes from manikinsService here, not from this class's
                // GetSerialNumberAsync.
                info.SerialNumber = await manikinsService.GetSerialNumberAsync(manikin);
            }

            return info;
        }

        /// <summary>
        /// Refreshes DeviceInfo first, then combines it with skill-guide statistics; any exception
        /// returns null.
        /// </summary>
        public async Task<ManikinLifeTimeData> GetManikinLifeTimeInfoAsync(DeviceModel data)
        {
            try
            {
                // UpdateDeviceInfoAsync swallows its own errors, so values below may be left from
                // an earlier refresh or at their defaults.
                await UpdateDeviceInfoAsync(data);
            
                var skillGuideStatistics = await Zalrevel.Ble.ServiceDefinitions.DeviceLifeTimeDataServiceDefinition.SkillGuideStatistics.TryReadAsync(data.Device.BleDevice);
                // Counts are parsed from their text; when the statistics read returns null the
                // empty string fails to parse and the count becomes 0.
                int.TryParse(skillGuideStatistics?.ButtonPressCounter.ToString() ?? string.Empty, out var skillGuideButtonPresses);
                int.TryParse(skillGuideStatistics?.RuntimeMinutes.ToString() ?? string.Empty, out var skillGuideRunTimeMinutes);

                // Battery minutes are used when present, adapter minutes only when the battery
                // value is null, and 0 when no RunTimeStatistics exists; the two are never added.
                // Once UpdateDeviceInfoAsync has filled RunTimeStatistics the battery value is
                // non-null, so it is used even when 0.
                var totalLifetimeRunTimeMinutes =
                    data.DeviceInfo.LifetimeData.RunTimeStatistics?.RuntimeBatteriesMinutes
                    ?? data.DeviceInfo.LifetimeData.RunTimeStatistics?.RuntimeAdapterMinutes
                    ?? 0;
                
                // Runtime minutes become seconds by multiplying with
                // AnalyticsHelper.SecondsInMinute, e.g. 90 minutes gives 90 × SecondsInMinute.
                return new ManikinLifeTimeData
                {
                    TotalNumberOfCompressions = Convert.ToInt32(data.DeviceInfo.TotalComperssions),
                    TotalNumberOfVentilations = Convert.ToInt32(data.DeviceInfo.TotalVentilations),
                    NumberOfBatteryChanges = data.DeviceInfo.LifetimeData.DisposableBatteryStatistics?.BatteryChangeCounter ?? 0,
                    LifeTimeRunTimeSeconds = Convert.ToInt32(totalLifetimeRunTimeMinutes) * AnalyticsHelper.SecondsInMinute,
                    NumberOfPowerOnEvents = Convert.ToInt32(data.DeviceInfo.LifetimeData.RunTimeStatistics?.PowerOnCounter ?? 0),
                    LifetimeCriticalBatteryCounter = data.DeviceInfo.LifetimeData.DisposableBatteryStatistics?.CriticalBatteryLevelCounter ?? 0,
                    NumberOfPowerButtonPressEvents = 0,
                    SkillguideButtonPressCount = skillGuideButtonPresses,
                    SkillguideRunTimeMinutes = skillGuideRunTimeMinutes
                };
            }
            catch
            {
                // The bare catch returns null without logging.
                return null;
            }
        }

        /// <summary>
        /// Returns the cached serial number when set; otherwise tries the device information
        /// characteristic, then falls back to ReadSerialNumberAsync, which sits outside the try so
        /// its errors reach the caller. The result is cached on the device, so later calls skip the
        /// reads.
        /// </summary>
        public async Task<string> GetSerialNumberAsync(ZalrevelDevice device)
        {
            if (!string.IsNullOrEmpty(device.SerialNumber))
            {
                return device.SerialNumber;
            }

            try
            {
                if (await Zalrevel.Ble.ServiceDefinitions.DeviceInformationServiceDefinition.SerialNumber.CanReadAsync(device.BleDevice))
                {
                    device.SerialNumber = await Zalrevel.Ble.ServiceDefinitions.DeviceInformationServiceDefinition.SerialNumber.ReadAsync(device.BleDevice);
                }
            }
            catch (Exception e)
            {
                // Logged through the static CrashAnalyticsService.Instance rather than the
                // injected analyticsService.
                CrashAnalyticsService.Instance.TrackError(e);
            }

            if (string.IsNullOrEmpty(device.SerialNumber))
            {
                device.SerialNumber = await device.BleDevice.ReadSerialNumberAsync();
            }

            return device.SerialNumber;
        }

        /// <summary>
        /// Returns true when the rename call completes and false, after logging, when it throws.
        /// </summary>
        public async Task<bool> RenameMinikinAsync(ZalrevelDevice device, string name)
        {
            try
            {
                await device.BleDevice.RenameAsync(name);
                return true;
            }
            catch (Exception e)
            {
                CrashAnalyticsService.Instance.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Method for handling when an instance of a Manikin/AED device was disconnected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="device"></param>
        private void OnInstanceDeviceDisconnected(object sender, Zalrevel.Ble.Device device)
        {
            // Finds the extra data entry bound to the disconnected BLE device; the result is null
            // when none matches or DevicesExtraData is null, and is passed on as it is.
            var manikin = manikinsService.DevicesExtraData?.FirstOrDefault(d => d.Device.BleDevice == device);
            AnalyticProvider.TrackManikinDisconnectedEvent(manikin, true);
        }

        /// <summary>
        /// Method for handling if a device unexpected is being disconnected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="device"></param>
        private void OnInstanceUnexpectedDisconnection(object sender, Zalrevel.Ble.Device device)
        {
            // Publishes the message before removing the wrapper, so subscribers can still find it
            // in ScannedDevices.
            var deviceObject = ScannedDevices.FirstOrDefault(i => i.Id == device.Id);
            if (deviceObject != null)
            {
                mvxMessenger.Publish(new DeviceDisappearedMessage(this, deviceObject));
                ScannedDevices.Remove(deviceObject);
            }

            // The scanner entry is cleaned even when the device was not in ScannedDevices.
            Zalrevel.Ble.Scanner.Instance.Clean(device);
        }

        /// <summary>
        /// Method for handling when a instance has disappeared.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="device"></param>
        private void OnInstanceDeviceDisappeared(object sender, Zalrevel.Ble.Device device)
        {
            // Only Zalrevel devices are tracked, so disappearances of other devices are ignored.
            if (device.Manufacturer != Zalrevel.Ble.Constants.Enums.Manufacturers.Zalrevel)
            {
                return;
            }
            
            // Devices with firmware installing are kept and no message is sent for them.
            var deviceObject = ScannedDevices.FirstOrDefault(i => i.Id == device.Id);
            if (deviceObject != null &&
                !deviceObject.IsFirmwareInstalling)
            {
                ScannedDevices.Remove(deviceObject);
                mvxMessenger.Publish(new DeviceDisappearedMessage(this, deviceObject));
            }
        }
        
        /// <summary>
        /// Bleplugin method for handling errors
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnInstanceBluetoothError(object sender, Zalrevel.Ble.Constants.Enums.BluetoothStatus e)
        {
            // Only errors whose sender is a Device are logged; all others are ignored.
            if (sender is Zalrevel.Ble.Device d)
            {
                analyticsService.TrackError( new Exception($"OnBluetoothError | Device: {d.Name} | BluetotohStatus: {e}"));
            }
        }
        
        /// <summary>
        /// Each of these four handlers only forwards the exception to analyticsService.
        /// </summary>
        private void OnCurrentDomainFirstChanceExceptionReceived(object sender, Exception e)
        {
            analyticsService.TrackError(e);
        }
        
        private void OnCurrentDomainUnhandled(object sender, Exception e)
        {
            analyticsService.TrackError(e);
        }
        
        private void OnNativeUnhandled(object sender, Exception e)
        {
            analyticsService.TrackError(e);
        }

        
        private void OnTaskSchedulerUnobservedTask(object sender, Exception e)
        {
            analyticsService.TrackError(e);
        }
        
        /// <summary>
        /// Applied before every scan: resets the advertisement filter to (false, true), sets a
        /// 15000 ms idle timeout and a 7500 ms pre-connection ping, and on Android makes the
        /// library explore every service.
        /// </summary>
        private void ConfigureDeviceManager()
        {
            Zalrevel.Ble.Scanner.Instance.SetZalrevelAdvertisementFilter(false, true);
            Zalrevel.Ble.Configuration.Instance.IdleTimeoutInMilliseconds = ConnectTimeoutInMilliseconds;
            Zalrevel.Ble.Configuration.Instance.PreConnectionPingTimeout = 7500; // ms
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                Zalrevel.Ble.Configuration.Instance.ServicesExplorationBehavior = Zalrevel.Ble.Constants.Enums.ServicesExplorationBehavior.ExploreEverything;
            }
        }

        /// <summary>
        /// Method for updating the info of a connected device
        /// </summary>
        /// <param name="data"></param>
        private async Task UpdateDeviceInfoAsync(DeviceModel data)
        {
            // State is checked again before each stage because the device can disconnect during
            // any await; once disconnected, later stages are skipped and fields already written
            // keep their new values. Errors are logged, not rethrown.
            try
            {
                if (data.Device.BleDevice != null && data.Device.State == DeviceState.Connected)
                {
                    // First of all, ensure the DeviceType is up-to-date (this is to check if it changed or was misinterpreted at discovery time)
                    if (data.Device.BleDevice.DeviceType != Zalrevel.Ble.Constants.Enums.ZalrevelDeviceType.Unknown)
                    {
                        // Firmware info is refreshed only when the library recognizes the device
                        // type.
                        await data.FirmwareInfo.UpdateInfo(data.Device.BleDevice);
                    }

                    if (data.Device.State == DeviceState.Connected)
                    {
                        // Second, do a general update of the manikin info
                        data.DeviceInfo.ManikinType = data.Device.BleDevice.DeviceType.ToString();
                        data.DeviceInfo.SerialNumber = await GetSerialNumberAsync(data.Device);
                    }

                    // Third, handle device lifetime and guideline info
                    if (data.Device.State == DeviceState.Connected)
                    {
                        // Uses the retrying read; a null result sets both totals to 0.
                        var cpr = await Zalrevel.Ble.ServiceDefinitions.DeviceLifeTimeDataServiceDefinition.CprStatistics.ReTryReadAsync(data.Device.BleDevice);
                        data.DeviceInfo.TotalComperssions = cpr?.CompressionsCounter ?? 0;
                        data.DeviceInfo.TotalVentilations = cpr?.VentilationsCounter ?? 0;
                    }

                    if (data.Device.State == DeviceState.Connected)
                    {
                        // Counters round-trip through text into ints, e.g. 1234 becomes 1234,
                        // while a value above int.MaxValue fails to parse and becomes 0.
                        int.TryParse(data.DeviceInfo.TotalComperssions.ToString() ?? string.Empty, out var compressionsCount);
                        int.TryParse(data.DeviceInfo.TotalVentilations.ToString() ?? string.Empty, out var ventilationsCount);
                        data.DeviceInfo.LifetimeData.CprStatistics = new Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.LifeTime.CprStatistics
                        {
                            CompressionsCounter = compressionsCount,
                            VentilationsCounter = ventilationsCount
                        };

                        var compressionInactivity = await Zalrevel.Ble.ServiceDefinitions.GuidelinesServiceDefinition.CompressionInactivity.TryReadAsync(data.Device.BleDevice);
                        // 0 when the inactivity guideline could not be read.
                        data.DeviceInfo.WarningFeedbackTimeoutInSeconds = compressionInactivity?.WarningFeedbackTimeoutInSeconds ?? 0;
                    }

                    if (data.Device.State == DeviceState.Connected)
                    {
                        // Unread battery statistics leave both counters null, which
                        // GetManikinLifeTimeInfoAsync then turns into 0.
                        var batteryStatistics = await Zalrevel.Ble.ServiceDefinitions.DeviceLifeTimeDataServiceDefinition.DisposableBatteryStatistics.TryReadAsync(data.Device.BleDevice);
                        data.DeviceInfo.LifetimeData.DisposableBatteryStatistics =
                            new Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.LifeTime.DisposableBatteryStatistics
                            {
                                BatteryChangeCounter = batteryStatistics?.BatteryChangeCounter != null ? (int?) batteryStatistics?.BatteryChangeCounter : null,
                                CriticalBatteryLevelCounter = batteryStatistics?.CriticalBatteryLevelCounter != null ? (int?) batteryStatistics?.CriticalBatteryLevelCounter : null
                            };
                    }

                    if (data.Device.State == DeviceState.Connected)
                    {
                        var runTimeStatistics = await Zalrevel.Ble.ServiceDefinitions.DeviceLifeTimeDataServiceDefinition.RunTimeStatistics.TryReadAsync(data.Device.BleDevice);
                        // With a null read, all three parses fail and each value becomes 0, so
                        // RunTimeStatistics is never left null once this stage runs.
                        int.TryParse(runTimeStatistics?.PowerOnCounter.ToString() ?? string.Empty, out var powerOnCount);
                        int.TryParse(runTimeStatistics?.RuntimeAdapterMinutes.ToString() ?? string.Empty, out var adapterMinutes);
                        int.TryParse(runTimeStatistics?.RuntimeBatteriesMinutes.ToString() ?? string.Empty, out var batteryMinutes);
                        data.DeviceInfo.LifetimeData.RunTimeStatistics =
                            new Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.LifeTime.RunTimeStatistics
                            {
                                PowerOnCounter = powerOnCount,
                                RuntimeAdapterMinutes = adapterMinutes,
                                RuntimeBatteriesMinutes = batteryMinutes
                            };
                    }
                }
            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
            }
        }

        /// <summary>
        /// Authenticate the <see cref="device"/> if needed and read its
        /// firmware information and DFU mode.
        /// </summary>
        private async Task HandleConnectedDevice(Zalrevel.Ble.Device device)
        {
            // Authentication comes first so the following firmware and DFU reads run on an
            // authenticated device; an exception stops the remaining reads and is only logged.
            try
            {
                await device.AuthenticateIfNeededAsync();
                
                await device.ReadFirmwareInformationAsync();
                await device.ReadIsInDfuModeAsync();
            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
            }
        }

        /// <summary>
        /// The filter method to define devices shown in the list
        /// </summary>
        private bool DevicesFilter(Zalrevel.Ble.Device device)
        {
            // A null IsFreeUser falls back to the learner flag. Free users do not see
            // TrueStandTsml or BrayderHstAutomatic devices.
            var isFreeUser = settingService.IsFreeUser ?? settingService.IsLearnerUser;
            
            if (isFreeUser )
            {
                return device.DeviceType != Zalrevel.Ble.Constants.Enums.ZalrevelDeviceType.TrueStandTsml &&
                       device.DeviceType != Zalrevel.Ble.Constants.Enums.ZalrevelDeviceType.BrayderHstAutomatic;
            }
            
            return true;
        }
    }
}
