// Stand-in for the phone's Bluetooth radio and the air around it: the simulated world that the
// Android.Bluetooth stand-in talks to. The host and tests drive it: switch Bluetooth on and off,
// add or remove simulated peripherals (manikins, AED trainers) and tell manikins what to do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;

namespace Android.Simulation
{
    public static class Radio
    {
        private static readonly object Sync = new object();
        private static readonly List<SimulatedPeripheral> PeripheralList = new List<SimulatedPeripheral>();
        private static readonly List<ScanCallback> Scans = new List<ScanCallback>();
        private static readonly Dictionary<AdvertiseCallback, AdvertiseData> Advertisements = new Dictionary<AdvertiseCallback, AdvertiseData>();
        private static readonly List<(Context Context, BroadcastReceiver Receiver, string Action)> Receivers = new List<(Context, BroadcastReceiver, string)>();
        private static Timer _airTimer;
        private static bool _isOn = true;

        /// <summary>Delay before a GATT answer comes back.</summary>
        public static int LatencyInMs { get; set; } = 5;

        /// <summary>Time between two advertisements of one peripheral.</summary>
        public static int AdvertisingIntervalInMs { get; set; } = 100;

        public static IReadOnlyList<SimulatedPeripheral> Peripherals { get { lock (Sync) return PeripheralList.ToList(); } }

        /// <summary>Bluetooth switched on or off on the phone; apps hear it as the adapter's state broadcast.</summary>
        public static bool IsOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                if (!value)
                {
                    lock (Sync) { Scans.Clear(); Advertisements.Clear(); }
                    foreach (var peripheral in Peripherals) peripheral.DropAll();
                }
                Broadcast(new Intent(BluetoothAdapter.ActionStateChanged).PutExtra(BluetoothAdapter.ExtraState, (int)(value ? State.On : State.Off)));
            }
        }

        /// <summary>The phone's broadcast to the receivers registered for its action.</summary>
        internal static void Broadcast(Intent intent)
        {
            foreach (var r in Receivers.Where(r => r.Action == intent.Action).ToList())
                r.Receiver.OnReceive(r.Context, intent);
        }

        public static T Add<T>(T peripheral) where T : SimulatedPeripheral
        {
            lock (Sync) PeripheralList.Add(peripheral);
            return peripheral;
        }

        /// <summary>The peripheral is switched off: it stops advertising and drops its connections.</summary>
        public static void Remove(SimulatedPeripheral peripheral)
        {
            lock (Sync) PeripheralList.Remove(peripheral);
            peripheral.DropAll();
        }

        internal static SimulatedPeripheral Find(string address) => Peripherals.FirstOrDefault(p => p.Address == address);

        internal static SimulatedPeripheral Connect(string address, BluetoothGatt gatt)
        {
            var peripheral = IsOn ? Find(address) : null;
            peripheral?.Accept(gatt);
            return peripheral;
        }

        internal static bool SetBond(string address, bool bonded)
        {
            var peripheral = Find(address);
            if (peripheral == null || !IsOn) return false;
            peripheral.IsBonded = bonded;
            return true;
        }

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, string action)
        {
            lock (Sync) Receivers.Add((context, receiver, action));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Sync) Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        internal static void StartScan(ScanCallback callback)
        {
            lock (Sync)
            {
                if (!IsOn || Scans.Contains(callback)) { callback.OnScanFailed(ScanFailure.AlreadyStarted); return; }
                Scans.Add(callback);
                _airTimer ??= new Timer(_ => Air(), null, 0, AdvertisingIntervalInMs);
            }
        }

        internal static void StopScan(ScanCallback callback)
        {
            lock (Sync) Scans.Remove(callback);
        }

        internal static bool StartAdvertising(AdvertiseCallback callback, AdvertiseData data)
        {
            lock (Sync)
            {
                if (!IsOn || Advertisements.ContainsKey(callback)) return false;
                Advertisements[callback] = data;
                _airTimer ??= new Timer(_ => Air(), null, 0, AdvertisingIntervalInMs);
            }
            return true;
        }

        internal static void StopAdvertising(AdvertiseCallback callback)
        {
            lock (Sync) Advertisements.Remove(callback);
        }

        /// <summary>One advertising interval: peripherals hear the phone, the phone's scans hear the peripherals.</summary>
        private static void Air()
        {
            List<ScanCallback> scans;
            List<AdvertiseData> phoneAdvertisements;
            List<SimulatedPeripheral> peripherals;
            lock (Sync)
            {
                scans = Scans.ToList();
                phoneAdvertisements = Advertisements.Values.ToList();
                peripherals = PeripheralList.ToList();
            }

            foreach (var peripheral in peripherals)
            {
                foreach (var advertisement in phoneAdvertisements)
                    peripheral.OnPhoneAdvertisement(advertisement);

                if (scans.Count == 0 || peripheral.IsConnected) continue;
                var result = new ScanResult(new BluetoothDevice(peripheral.Address), peripheral.Rssi, new ScanRecord(peripheral.NextAdvertisement()));
                foreach (var scan in scans)
                    scan.OnScanResult(ScanCallbackType.AllMatches, result);
            }
        }
    }
}
