// Stand-in for Mono.Android's Android.Bluetooth.LE (scanner with its callback, results and scan
// records; advertiser with its data, settings and callback). Backed by the simulated radio.
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Simulation;

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType { AllMatches = 1 }
    public enum ScanFailure { AlreadyStarted = 1, InternalError = 3 }
    public enum AdvertiseFailure { DataTooLarge = 1, AlreadyStarted = 3, InternalError = 4 }
    public enum AdvertiseMode { LowPower = 0, Balanced = 1, LowLatency = 2 }
    public enum AdvertiseTx { PowerUltraLow = 0, PowerLow = 1, PowerMedium = 2, PowerHigh = 3 }

    public abstract class ScanCallback
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnScanFailed(ScanFailure errorCode) { }
    }

    public sealed class ScanResult
    {
        internal ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord)
        {
            Device = device;
            Rssi = rssi;
            ScanRecord = scanRecord;
        }

        public BluetoothDevice Device { get; }
        public int Rssi { get; }
        public ScanRecord ScanRecord { get; }
    }

    public sealed class ScanRecord
    {
        private readonly byte[] _bytes;

        internal ScanRecord(byte[] bytes) { _bytes = bytes; }

        /// <summary>The raw advertisement: length-prefixed AD structures.</summary>
        public byte[] GetBytes() => _bytes;
    }

    public sealed class BluetoothLeScanner
    {
        internal static readonly BluetoothLeScanner Instance = new BluetoothLeScanner();

        /// <summary>Android refuses a scan to an app without the scan permission.</summary>
        public void StartScan(ScanCallback callback)
        {
            if (!Phone.IsGranted("android.permission.BLUETOOTH_SCAN"))
                throw new System.Security.SecurityException("Need android.permission.BLUETOOTH_SCAN permission");
            Radio.StartScan(callback);
        }

        public void StopScan(ScanCallback callback) => Radio.StopScan(callback);
    }

    public abstract class AdvertiseCallback
    {
        public virtual void OnStartSuccess(AdvertiseSettings settingsInEffect) { }
        public virtual void OnStartFailure(AdvertiseFailure errorCode) { }
    }

    public sealed class AdvertiseSettings
    {
        public AdvertiseMode Mode { get; private set; }
        public AdvertiseTx TxPowerLevel { get; private set; }
        public bool IsConnectable { get; private set; }

        public sealed class Builder
        {
            private readonly AdvertiseSettings _settings = new AdvertiseSettings();
            public Builder SetAdvertiseMode(AdvertiseMode mode) { _settings.Mode = mode; return this; }
            public Builder SetTxPowerLevel(AdvertiseTx level) { _settings.TxPowerLevel = level; return this; }
            public Builder SetConnectable(bool connectable) { _settings.IsConnectable = connectable; return this; }
            public AdvertiseSettings Build() => _settings;
        }
    }

    public sealed class AdvertiseData
    {
        public IList<ParcelUuid> ServiceUuids { get; } = new List<ParcelUuid>();
        public IDictionary<int, byte[]> ManufacturerSpecificData { get; } = new Dictionary<int, byte[]>();

        public sealed class Builder
        {
            private readonly AdvertiseData _data = new AdvertiseData();
            public Builder AddServiceUuid(ParcelUuid serviceUuid) { _data.ServiceUuids.Add(serviceUuid); return this; }
            public Builder AddManufacturerData(int manufacturerId, byte[] manufacturerSpecificData) { _data.ManufacturerSpecificData[manufacturerId] = manufacturerSpecificData; return this; }
            public AdvertiseData Build() => _data;
        }
    }

    public sealed class BluetoothLeAdvertiser
    {
        internal static readonly BluetoothLeAdvertiser Instance = new BluetoothLeAdvertiser();

        /// <summary>
        /// The callbacks run synchronously on the caller's thread in this stub. Android delivers
        /// them later, on the main thread.
        /// </summary>
        public void StartAdvertising(AdvertiseSettings settings, AdvertiseData advertiseData, AdvertiseCallback callback)
        {
            // Legacy advertising carries 31 bytes: 3 for flags, 2+2 per 16-bit and 2+16 per 128-bit UUID.
            var size = 3 + advertiseData.ServiceUuids.Sum(u => u.Uuid.Is16Bit ? 4 : 18)
                       + advertiseData.ManufacturerSpecificData.Values.Sum(d => 4 + d.Length);
            if (size > 31)
                callback.OnStartFailure(AdvertiseFailure.DataTooLarge);
            else if (!Radio.StartAdvertising(callback, advertiseData))
                callback.OnStartFailure(AdvertiseFailure.AlreadyStarted);
            else
                callback.OnStartSuccess(settings);
        }

        public void StopAdvertising(AdvertiseCallback callback) => Radio.StopAdvertising(callback);
    }
}

namespace Android.OS
{
    public sealed class ParcelUuid
    {
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }

        public Java.Util.UUID Uuid { get; }

        public static ParcelUuid FromString(string uuid) => new ParcelUuid(Java.Util.UUID.FromString(uuid));

        public override string ToString() => Uuid.ToString();
    }
}
