using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Exceptions;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble
{
    /// <summary>
    /// Listens for advertisements (through Android's LE scanner), keeps one Device per address
    /// that passes the advertisement filter, and reports devices appearing, disappearing and
    /// disconnecting, and the adapter being switched on or off.
    /// </summary>
    public class Scanner : ILoggableObject
    {
        /// <summary>
        /// Created on first access. The constructor registers the adapter receiver and the default
        /// filter at that point.
        /// </summary>
        public static Scanner Instance { get; } = new Scanner();

        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
        private readonly Callback _callback;
        private Timer _disappearanceTimer;

        private Scanner()
        {
            _callback = new Callback(this);
            // The default keeps the maker's devices unless their name contains DfuTarg.
            SetZalrevelAdvertisementFilter(false, true);
            Android.App.Application.Context.RegisterReceiver(new AdapterStateReceiver(this), new IntentFilter(BluetoothAdapter.ActionStateChanged));
        }

        public event EventHandler<bool> AdapterStateChanged;
        public event EventHandler<AdvertisementInfo> AdvertisementInfoReceived;
        public event EventHandler<Device> DeviceAppeared;
        public event EventHandler<Device> DeviceDisappeared;
        public event EventHandler<Device> DeviceDisconnected;
        public event EventHandler<Device> UnexpectedDisconnection;
        public event EventHandler<BluetoothStatus> BluetoothError;

        public bool IsAdapterOn => BluetoothAdapter.DefaultAdapter.IsEnabled;

        public bool IsRunning { get; private set; }

        /// <summary>Only advertisements passing this filter make devices.</summary>
        public Func<AdvertisementInfo, bool> AdvertisementFilter { get; set; }

        /// <summary>
        /// Keeps the maker's devices; with includeDfuTargDevices also devices advertising as
        /// DfuTarg (bootloaders), and with isRealDfuTarg only those without the maker's data.
        /// </summary>
        public void SetZalrevelAdvertisementFilter(bool includeDfuTargDevices, bool isRealDfuTarg)
        {
            // The flag pairs give these results. With (false, false), only maker devices pass.
            // With (false, true), only maker devices not named DfuTarg pass. With (true, false),
            // maker devices and any DfuTarg pass. With (true, true), maker devices not named
            // DfuTarg pass, plus DfuTarg devices without the maker's data.
            AdvertisementFilter = info => info.Manufacturer == Manufacturers.Zalrevel && !(isRealDfuTarg && IsDfuTarg(info))
                                          || includeDfuTargDevices && IsDfuTarg(info) && (!isRealDfuTarg || info.Manufacturer != Manufacturers.Zalrevel);
        }

        /// <summary>
        /// A null name counts as not DfuTarg. The substring match is case-sensitive.
        /// </summary>
        private static bool IsDfuTarg(AdvertisementInfo info) => info.DeviceName?.Contains("DfuTarg") == true;

        public Task StartScanningAsync()
        {
            // Calling this twice starts only one scan and one timer.
            if (IsRunning)
                return Task.CompletedTask;
            // The LE scanner is null while the adapter is off, so this throws before IsRunning is
            // set.
            var scanner = BluetoothAdapter.DefaultAdapter.BluetoothLeScanner ?? throw new BluetoothAdapterIsOffException();
            scanner.StartScan(_callback);
            IsRunning = true;
            // Fires every second on a thread-pool thread, which is why _devices is always accessed
            // under its lock.
            _disappearanceTimer = new Timer(_ => RemoveDisappearedDevices(), null, 1000, 1000);
            this.Info("Scanning started");
            return Task.CompletedTask;
        }

        public Task StopScanningAsync()
        {
            if (!IsRunning)
                return Task.CompletedTask;
            // With the adapter off there is no scanner to stop, but the timer and the flag are
            // still reset.
            BluetoothAdapter.DefaultAdapter.BluetoothLeScanner?.StopScan(_callback);
            _disappearanceTimer?.Dispose();
            IsRunning = false;
            this.Info("Scanning stopped");
            return Task.CompletedTask;
        }

        public List<Device> GetDevices(Func<Device, bool> filter = null)
        {
            // Returns a copy taken under the lock, so callers can enumerate it while scan results
            // keep arriving.
            lock (_devices) return _devices.Values.Where(d => filter?.Invoke(d) ?? true).ToList();
        }

        public Device GetDeviceOrDefault(string id)
        {
            // Checked first because Dictionary.TryGetValue throws on a null key.
            lock (_devices) return id != null && _devices.TryGetValue(id, out var device) ? device : null;
        }

        public Device GetDeviceOrDefault(Func<Device, bool> predicate) => GetDevices(predicate).FirstOrDefault();

        /// <summary>The device with this id, once an advertisement of it has been heard.</summary>
        public async Task<Device> WaitForDeviceToAppearAsync(string id)
        {
            var appeared = new TaskCompletionSource<Device>();
            void OnAppeared(object sender, Device device)
            {
                if (device.Id == id) appeared.TrySetResult(device);
            }

            // The handler is subscribed before the dictionary is checked, so a device appearing
            // between the check and the await is not missed.
            DeviceAppeared += OnAppeared;
            try
            {
                // TrySetResult ignores any later matching appearance.
                return GetDeviceOrDefault(id) ?? await appeared.Task;
            }
            finally
            {
                DeviceAppeared -= OnAppeared;
            }
        }

        /// <summary>Forgets the device; its next advertisement makes it appear again.</summary>
        public void Clean(string id)
        {
            // No DeviceDisappeared is raised for a device removed here.
            lock (_devices) _devices.Remove(id);
        }

        public void Clean(Device device) => Clean(device?.Id);

        private void OnScanResult(ScanResult result)
        {
            var info = AdvertisementInfo.From(result);
            // A null filter lets every advertisement through.
            if (AdvertisementFilter != null && !AdvertisementFilter(info))
                return;

            Device device;
            bool isNew;
            lock (_devices)
            {
                isNew = !_devices.TryGetValue(info.BluetoothAddress, out device);
                if (isNew)
                    _devices[info.BluetoothAddress] = device = new Device(info);
            }

            // A new Device is already built from this info, so only known devices need Update.
            if (!isNew)
                device.Update(info);
            // Events are raised outside the lock so handlers never run while holding it. Here the
            // sender is the device, not the scanner.
            AdvertisementInfoReceived?.Invoke(device, info);
            if (isNew)
            {
                this.Info($"{device} appeared ({device.DeviceType})");
                DeviceAppeared?.Invoke(this, device);
            }
        }

        private void RemoveDisappearedDevices()
        {
            // With a timeout of 5000 ms, a check at 12:00:10 drops devices last seen before
            // 12:00:05.
            var limit = DateTime.UtcNow.AddMilliseconds(-Configuration.Instance.DisappearanceTimeoutInMilliseconds);
            List<Device> gone;
            lock (_devices)
            {
                // Only devices whose ConnectionState is Undefined are dropped, so a silent
                // connected device stays listed.
                gone = _devices.Values.Where(d => d.LastSeen < limit && d.ConnectionState == ConnectionState.Undefined).ToList();
                foreach (var device in gone)
                    _devices.Remove(device.Id);
            }
            // Raised after the lock is released, in the same order the devices were removed.
            foreach (var device in gone)
            {
                this.Info($"{device} disappeared");
                DeviceDisappeared?.Invoke(this, device);
            }
        }

        internal void OnDeviceDisconnected(Device device) => DeviceDisconnected?.Invoke(this, device);

        internal void OnUnexpectedDisconnection(Device device) => UnexpectedDisconnection?.Invoke(this, device);

        /// <summary>
        /// The sender is the device here, whereas the adapter-off error at the call below uses the
        /// scanner.
        /// </summary>
        internal void OnBluetoothError(Device device, BluetoothStatus status) => BluetoothError?.Invoke(device, status);

        private void OnAdapterStateChanged(bool isOn)
        {
            this.Info($"Bluetooth adapter is {(isOn ? "on" : "off")}");
            if (!isOn)
            {
                // The system stops the scan without StopScanningAsync, so the flag and timer are
                // reset here. That lets the next StartScanningAsync really start.
                IsRunning = false;
                _disappearanceTimer?.Dispose();
                BluetoothError?.Invoke(this, BluetoothStatus.AdapterOff);
            }
            // Raised after BluetoothError, so BluetoothError handlers see the adapter as off
            // before AdapterStateChanged arrives.
            AdapterStateChanged?.Invoke(this, isOn);
        }

        private sealed class Callback : ScanCallback
        {
            private readonly Scanner _scanner;

            public Callback(Scanner scanner) => _scanner = scanner;

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result) => _scanner.OnScanResult(result);

            /// <summary>
            /// Only logged. IsRunning and the disappearance timer are left as they are.
            /// </summary>
            public override void OnScanFailed(ScanFailure errorCode) => _scanner.Warn($"Scan failed : {errorCode}");
        }

        private sealed class AdapterStateReceiver : BroadcastReceiver
        {
            private readonly Scanner _scanner;

            public AdapterStateReceiver(Scanner scanner) => _scanner = scanner;

            public override void OnReceive(Context context, Intent intent)
            {
                // A missing extra reads as Off. Transitional states such as turning on or off are
                // ignored.
                var state = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, (int)State.Off);
                if (state == State.On || state == State.Off)
                    _scanner.OnAdapterStateChanged(state == State.On);
            }
        }
    }
}
