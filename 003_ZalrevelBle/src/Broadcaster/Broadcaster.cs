using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using Zalrevel.Ble.Exceptions;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.Broadcaster
{
    /// <summary>Advertises commands from the phone: the maker's 16-bit company UUID and a 128-bit payload UUID.</summary>
    public class Broadcaster : ILoggableObject
    {
        /// <summary>
        /// A single process-wide instance holds the callback of the running advertisement.
        /// </summary>
        public static Broadcaster Instance { get; } = new Broadcaster();

        private Callback _callback;

        private Broadcaster()
        {
        }

        public async Task StartBroadcastingShortCompanyUuidAndCustomPayloadAsync(Guid payload)
        {
            var advertiser = BluetoothAdapter.DefaultAdapter.BluetoothLeAdvertiser ?? throw new BluetoothAdapterIsOffException();
            var settings = new AdvertiseSettings.Builder()
                .SetAdvertiseMode(AdvertiseMode.LowLatency)
                .SetTxPowerLevel(AdvertiseTx.PowerHigh)
                .SetConnectable(false)
                .Build();
            var data = new AdvertiseData.Builder()
                .AddServiceUuid(ParcelUuid.FromString($"0000{AdvertisementInfo.ZalrevelCompanyId:x4}-0000-1000-8000-00805f9b34fb"))
                .AddServiceUuid(ParcelUuid.FromString(payload.ToString()))
                .Build();

            var callback = new Callback();
            advertiser.StartAdvertising(settings, data, callback);
            // The start outcome arrives on the callback, and TrySetResult keeps only the first
            // one.
            var error = await callback.Started.Task;
            if (error != null)
                throw new ZalrevelBleException($"Broadcasting {payload} failed : {error}");
            // The callback is stored only after a successful start, so StopBroadcastingAsync never
            // stops a failed one.
            _callback = callback;
            this.Info($"Broadcasting {payload}");
        }

        public Task StopBroadcastingAsync()
        {
            // The field is cleared before stopping, so a second call does nothing.
            var callback = _callback;
            _callback = null;
            if (callback != null)
                BluetoothAdapter.DefaultAdapter.BluetoothLeAdvertiser?.StopAdvertising(callback);
            return Task.CompletedTask;
        }

        private sealed class Callback : AdvertiseCallback
        {
            public readonly TaskCompletionSource<AdvertiseFailure?> Started = new TaskCompletionSource<AdvertiseFailure?>();

            public override void OnStartSuccess(AdvertiseSettings settingsInEffect) => Started.TrySetResult(null);

            public override void OnStartFailure(AdvertiseFailure errorCode) => Started.TrySetResult(errorCode);
        }
    }
}
