using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JsonEvents.CPREvents.DataModel;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Manikins.Scaners;

namespace SkillReporter.Core.Services.Manikins
{
    /// <summary>
    /// Keeps one scanner per connection type and the extra data of every connected device.
    /// Connections run one at a time, and at most six devices of a connection type are connected.
    /// Every state change is published as an <see cref="UpdateDeviceStatusMessage"/>.
    /// </summary>
    public class ManikinsService : IManikinsService
    {
        /// <summary>
        /// This limit applies per connection type and counts only devices in the Connected state.
        /// </summary>
        private const int MaxConnectedDevices = 6;

        private readonly IMvxMessenger mvxMessenger;
        private readonly ICrashAnalyticsService analyticsService;
        /// <summary>
        /// This semaphore has one slot, so only one connection runs at a time.
        /// </summary>
        private readonly SemaphoreSlim connectingSemaphore = new SemaphoreSlim(1, 1);
        private readonly MvxSubscriptionToken deviceDisappearedMessageToken;

        private IScannerService bleScanner;
        private IScannerService usbScanner;

        public MvxObservableCollection<DeviceModel> DevicesExtraData { get; } = new MvxObservableCollection<DeviceModel>();

        // The scanners are created on first use: BleScannerService resolves this service in its
        // constructor, so building it here would recurse.
        private IScannerService BleScanner => bleScanner ?? (bleScanner = new BleScannerService());

        private IScannerService UsbScanner => usbScanner ?? (usbScanner = new UsbScannerService());

        public ManikinsService(IMvxMessenger mvxMessenger, ICrashAnalyticsService analyticsService)
        {
            this.mvxMessenger = mvxMessenger;
            this.analyticsService = analyticsService;
            // The token is kept in a field because MvvmCross drops a subscription once its token
            // is collected.
            deviceDisappearedMessageToken = mvxMessenger.Subscribe<DeviceDisappearedMessage>(OnDeviceDisappearedMessage, MvxReference.Strong);
        }

        public async Task<DeviceState> ConnectDeviceAsync(ZalrevelDevice device)
        {
            // The previous state is restored when the limit refuses the device.
            var previousState = device.State;
            var connectionType = GetConnectionType(device);
            var scanner = GetScanner(connectionType);
            // The stopwatch first measures the wait for the semaphore, then it is restarted to
            // time the connection.
            var stopwatch = Stopwatch.StartNew();

            // A device asked for while another one is connecting waits its turn.
            if (connectingSemaphore.CurrentCount == 0)
            {
                SetState(device, DeviceState.WaitConnection);
            }

            await connectingSemaphore.WaitAsync();
            try
            {
                device.WaitConnectingDeviceTime = stopwatch.ElapsedMilliseconds;

                // The device itself is not counted, so a reconnect of a connected device passes.
                if (GetConnectedDevices(connectionType).Count(d => d != device) >= MaxConnectedDevices)
                {
                    SetState(device, previousState);
                    return device.State;
                }

                SetState(device, DeviceState.Connecting);
                // From here, TimeToConnectionInMs covers the scanner connection and the
                // authentication check.
                stopwatch.Restart();
                if (!await scanner.ConnectDeviceAsync(device))
                {
                    SetState(device, DeviceState.Failed);
                    // Returning inside try still runs the finally block, so the semaphore is
                    // released.
                    return device.State;
                }

                // The scanner reports a connected device even when its authentication failed; a
                // device in DFU mode is not authenticated.
                if (device.BleDevice != null && !device.IsInDFUMode && !device.BleDevice.IsAuthenticated)
                {
                    SetState(device, DeviceState.NeedAuthorization);
                    return device.State;
                }

                var model = new DeviceModel
                {
                    ConnectionDeviceType = connectionType,
                    Device = device,
                    GeneratedDeviceId = Guid.NewGuid().ToString(),
                    SessionId = Guid.NewGuid().ToString(),
                    TimeToConnectionInMs = stopwatch.ElapsedMilliseconds
                };

                var manikinInfo = await scanner.GetManikinInfoAsync(model);
                // When no manikin info comes back, the type and serial number stay null.
                model.DeviceInfo.ManikinType = manikinInfo?.ManikinType;
                model.DeviceInfo.SerialNumber = manikinInfo?.ManikinSerialNumber;
                await model.FirmwareInfo.UpdateInfo(device.BleDevice);

                AnalyticProvider.TrackManikinConnectedEvent(model);

                // A reconnect replaces the data kept from the earlier connection.
                var earlierModel = GetDeviceModel(device);
                if (earlierModel != null)
                {
                    DevicesExtraData.Remove(earlierModel);
                }

                DevicesExtraData.Add(model);
                // ConnectedTime is set before the state, so subscribers of the Connected message
                // can already read it.
                device.ConnectedTime = DateTime.Now;
                SetState(device, DeviceState.Connected);
            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
                // Any exception leaves the device as Failed, and the semaphore is still released.
                SetState(device, DeviceState.Failed);
            }
            finally
            {
                connectingSemaphore.Release();
            }

            return device.State;
        }

        public async Task ReconnectManikinAsync(ZalrevelDevice device)
        {
            // The device is reconnected only after it shows up in a scan again.
            await GetScanner(device).WaitForDeviceToAppearAsync(device);
            await ConnectDeviceAsync(device);
        }

        public async Task DisconnectDeviceAsync(ZalrevelDevice device, bool isDisconnectedByUser = true)
        {
            // Disconnecting is published before the scanner call. The device ends as Available
            // even when it had no extra data.
            SetState(device, DeviceState.Disconnecting);
            await GetScanner(device).DisconnectDeviceAsync(device);

            var model = GetDeviceModel(device);
            if (model != null)
            {
                DevicesExtraData.Remove(model);
                // BleScannerService reports Bluetooth disconnections itself when the library
                // raises them, so only the others are reported here.
                if (device.BleDevice == null)
                {
                    AnalyticProvider.TrackManikinDisconnectedEvent(model, isDisconnectedByUser);
                }
            }

            SetState(device, DeviceState.Available);
        }

        public async Task DisconnectAllDevices()
        {
            // Only a scanner already created can hold connected devices.
            var devices = new[] { bleScanner, usbScanner }
                .Where(s => s != null)
                .SelectMany(s => s.ScannedDevices)
                .Where(d => d.State == DeviceState.Connected || d.State == DeviceState.NeedAuthorization)
                .ToList();

            // The list was materialized above because each disconnect changes the state that the
            // filter reads.
            foreach (var device in devices)
            {
                await DisconnectDeviceAsync(device);
            }
        }

        public Task StartSearchingDevicesAsync(ConnectionDeviceType connectionType)
        {
            // A device whose connection failed is offered again by the next search (a device page
            // opening, Bluetooth back on): the device items connect only an available device.
            foreach (var device in GetDevices(connectionType, DeviceState.Failed))
            {
                SetState(device, DeviceState.Available);
            }

            return GetScanner(connectionType).StartSearchingDevicesAsync();
        }

        public Task StopSearchingDevicesAsync(ConnectionDeviceType connectionType) => GetScanner(connectionType).StopSearchingDevicesAsync();

        public bool IsRunning(ConnectionDeviceType connectionType) => GetScanner(connectionType).IsRunning;

        public void SetDFUScannerMode(bool isInDFU) => BleScanner.IsInDFUMode = isInDFU;

        public IEnumerable<ZalrevelDevice> UpdateNewDevicesAsync(ConnectionDeviceType connectionType) => GetScanner(connectionType).GetNewScannedDevices();

        public Task<DeviceBatteryState> GetBatteryStateAsync(ZalrevelDevice device) => GetScanner(device).GetBatteryStateAsync(device);

        public Task<DeviceInfo> GetDeviceInfoAsync(ManikinDevice manikin) => GetScanner(manikin).GetDeviceInfoAsync(manikin);

        public Task<string> GetSerialNumberAsync(ZalrevelDevice device) => GetScanner(device).GetSerialNumberAsync(device);

        public Task<ManikinLifeTimeData> GetManikinLifeTimeData(ZalrevelDevice device)
        {
            // Lifetime data is read only for a connected device, whose extra data holds the
            // counters.
            var model = GetDeviceModel(device);
            // A device that is not connected gets null rather than a scanner call.
            return model == null ? Task.FromResult<ManikinLifeTimeData>(null) : GetScanner(device).GetManikinLifeTimeInfoAsync(model);
        }

        public async Task<bool> RenameMinikinAsync(ZalrevelDevice device, string name)
        {
            var isRenamed = await GetScanner(device).RenameMinikinAsync(device, name);
            if (isRenamed)
            {
                mvxMessenger.Publish(new RenamedDeviceMessage(this, device));
            }

            return isRenamed;
        }

        public string GetCurrentSessionId(ManikinDevice manikin) => GetDeviceModel(manikin)?.SessionId;

        /// <summary>
        /// A manikin that is not connected still gets a new id, but the id is not stored anywhere.
        /// </summary>
        public string GenerateNewSessionId(ManikinDevice manikin)
        {
            var sessionId = Guid.NewGuid().ToString();
            var model = GetDeviceModel(manikin);
            if (model != null)
            {
                model.SessionId = sessionId;
            }

            return sessionId;
        }

        public Task<string> GetManikinTechInfo(ZalrevelDevice device)
        {
            // The versions were read when the device connected; a device with no extra data shows
            // them as unknown.
            var firmwareInfo = GetDeviceModel(device)?.FirmwareInfo ?? new ManikinFirmwareInfo();
            var info = $"Type: {device.ZalrevelDeviceType}\n" +
                       $"Main board: {firmwareInfo.MainBoardAppVersion}\n" +
                       $"BLE: {firmwareInfo.BLEAppVersion}\n" +
                       $"CPR: {firmwareInfo.CPRAppVersion}\n" +
                       $"Bootloader: {firmwareInfo.CPRBootloader}\n" +
                       $"Library: {firmwareInfo.LibVersion}";
            if (!string.IsNullOrEmpty(firmwareInfo.AEDSkinAppVersion))
            {
                info += $"\nAED skin: {firmwareInfo.AEDSkinAppVersion}";
            }

            return Task.FromResult(info);
        }

        public async Task ChangeSoundAsync(ConnectionDeviceType connectionType, bool isSoundTurnedOn)
        {
            try
            {
                // Only the USB manikins take a volume command.
                foreach (var manikin in GetConnectedManikins(connectionType).Where(m => m.UsbDevice != null))
                {
                    // The volume is 1 for on and 0 for off. An exception stops the remaining
                    // manikins and is only logged.
                    await manikin.UsbDevice.SetAudioVolumeAsync(isSoundTurnedOn ? 1 : 0);
                }
            }
            catch (Exception e)
            {
                analyticsService.TrackError(e);
            }
        }

        public IEnumerable<ZalrevelDevice> GetConnectedDevices(ConnectionDeviceType connectionType) => GetDevices(connectionType, DeviceState.Connected);

        /// <summary>
        /// The list is materialized, so callers get a snapshot that later state changes do not
        /// alter.
        /// </summary>
        public IEnumerable<ManikinDevice> GetConnectedManikins(ConnectionDeviceType connectionType) => GetDevices(connectionType, DeviceState.Connected).OfType<ManikinDevice>().ToList();

        public IEnumerable<ZalrevelDevice> GetConnectingDevices(ConnectionDeviceType connectionType) => GetDevices(connectionType, DeviceState.Connecting);

        public IEnumerable<ZalrevelDevice> GetWaitConnectingDevices(ConnectionDeviceType connectionType) => GetDevices(connectionType, DeviceState.WaitConnection);

        public IEnumerable<ZalrevelDevice> GetConnectingManikins(ConnectionDeviceType connectionType) => GetDevices(connectionType, DeviceState.Connecting).OfType<ManikinDevice>().ToList();

        public IEnumerable<ZalrevelDevice> GetDisconnectingDevices(ConnectionDeviceType connectionType) => GetDevices(connectionType, DeviceState.Disconnecting);

        public IEnumerable<ManikinDevice> GetScannedManikins(ConnectionDeviceType connectionType) => GetScanner(connectionType).ScannedDevices.OfType<ManikinDevice>().ToList();

        public IEnumerable<AedDevice> GetScannedAedDevices() => BleScanner.ScannedDevices.OfType<AedDevice>().ToList();

        /// <summary>
        /// A device that disappears, or drops its connection unexpectedly, loses its extra data and
        /// is published as Disappeared.
        /// </summary>
        private void OnDeviceDisappearedMessage(DeviceDisappearedMessage message)
        {
            var model = GetDeviceModel(message.Device);
            if (model != null)
            {
                DevicesExtraData.Remove(model);
                if (message.Device.BleDevice == null)
                {
                    AnalyticProvider.TrackManikinDisconnectedEvent(model, false);
                }
            }

            // Disappeared is published even for a device that had no extra data.
            SetState(message.Device, DeviceState.Disappeared);
        }

        private void SetState(ZalrevelDevice device, DeviceState state)
        {
            device.State = state;
            // Every call publishes a message, even when the state is unchanged.
            mvxMessenger.Publish(new UpdateDeviceStatusMessage(this, device));
        }

        private List<ZalrevelDevice> GetDevices(ConnectionDeviceType connectionType, DeviceState state)
        {
            return GetScanner(connectionType).ScannedDevices.Where(d => d.State == state).ToList();
        }

        private DeviceModel GetDeviceModel(ZalrevelDevice device) => DevicesExtraData.FirstOrDefault(d => d.Device == device);

        /// <summary>
        /// A device without a BleDevice is treated as USB.
        /// </summary>
        private static ConnectionDeviceType GetConnectionType(ZalrevelDevice device) => device.BleDevice != null ? ConnectionDeviceType.Ble : ConnectionDeviceType.Usb;

        private IScannerService GetScanner(ZalrevelDevice device) => GetScanner(GetConnectionType(device));

        /// <summary>
        /// Any connection type other than Usb goes to the BLE scanner.
        /// </summary>
        private IScannerService GetScanner(ConnectionDeviceType connectionType) => connectionType == ConnectionDeviceType.Usb ? UsbScanner : BleScanner;
    }
}
