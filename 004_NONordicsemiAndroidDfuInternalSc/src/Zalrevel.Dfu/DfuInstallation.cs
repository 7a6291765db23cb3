using System;
using System.IO;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using Zalrevel.Dfu.Enums;
using Zalrevel.Dfu.EventArgs;

namespace Zalrevel.Dfu.Enums
{
    public enum DfuState
    {
        NotStarted,
        Connecting,
        Starting,
        EnablingDfuMode,
        Uploading,
        Validating,
        Disconnecting,
        Completed,
        Aborted,
        Error,
    }

    public enum DfuError
    {
        None,
        FileNotFound,
        DeviceDisconnected,
        DeviceNotSupported,
    }
}

namespace Zalrevel.Dfu.EventArgs
{
    public class DfuErrorEventArgs : System.EventArgs
    {
        public DfuErrorEventArgs(DfuError error, string message)
        {
            Error = error;
            Message = message;
        }

        public DfuError Error { get; }
        public string Message { get; }
    }

    public class DfuProgressChangedEventArgs : System.EventArgs
    {
        public DfuProgressChangedEventArgs(double progress) => Progress = progress;

        /// <summary>0..1</summary>
        public double Progress { get; }
    }
}

namespace Zalrevel.Dfu
{
    /// <summary>
    /// One firmware upload to a device over the secure DFU service (0xFE59): connects, checks the
    /// device offers the service, and reports its state, progress and errors; Task completes when
    /// the upload ends and faults when it fails.
    /// </summary>
    public class DfuInstallation
    {
        private static readonly UUID SecureDfuService = UUID.FromString("0000fe59-0000-1000-8000-00805f9b34fb");
        private readonly TaskCompletionSource _completion = new TaskCompletionSource();

        public DfuInstallation(string deviceId, string filePath)
        {
            DeviceId = deviceId;
            FilePath = filePath;
        }

        public string DeviceId { get; }
        public string FilePath { get; }
        public bool ForceDfu { get; set; }
        public ushort PacketReceiptNotificationParameter { get; init; }
        public bool DisableNotification { get; init; }
        public bool EnableUnsafeExperimentalButtonlessServiceInSecureDfu { get; init; }

        public event EventHandler<DfuState> StateChanged;
        public event EventHandler<DfuProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<DfuErrorEventArgs> ErrorOccured;

        public Task Task => _completion.Task;

        public void Start() => _ = RunAsync();

        private async Task RunAsync()
        {
            if (!File.Exists(FilePath))
            {
                Fail(DfuError.FileNotFound, $"Firmware file '{FilePath}' not found");
                return;
            }

            StateChanged?.Invoke(this, DfuState.Connecting);
            var callback = new GattCallback();
            var gatt = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(DeviceId).ConnectGatt(Android.App.Application.Context, false, callback);
            try
            {
                if (await callback.Connected.Task.WaitAsync(TimeSpan.FromSeconds(10)) != ProfileState.Connected || !gatt.DiscoverServices())
                {
                    Fail(DfuError.DeviceDisconnected, $"Could not connect to '{DeviceId}'");
                    return;
                }

                await callback.ServicesDiscovered.Task.WaitAsync(TimeSpan.FromSeconds(10));
                if (gatt.GetService(SecureDfuService) == null)
                {
                    Fail(DfuError.DeviceNotSupported, $"'{DeviceId}' offers no DFU service");
                    return;
                }

                StateChanged?.Invoke(this, DfuState.Starting);
                ProgressChanged?.Invoke(this, new DfuProgressChangedEventArgs(0));
                Fail(DfuError.DeviceNotSupported, "Uploading over the DFU service is not available yet");
            }
            catch (TimeoutException)
            {
                Fail(DfuError.DeviceDisconnected, $"'{DeviceId}' did not answer");
            }
            finally
            {
                gatt.Disconnect();
            }
        }

        private void Fail(DfuError error, string message)
        {
            ErrorOccured?.Invoke(this, new DfuErrorEventArgs(error, message));
            StateChanged?.Invoke(this, DfuState.Error);
            _completion.TrySetException(new Exception(message));
        }

        public string ToDebugString() => $"DFU of '{FilePath}' on {DeviceId} (force={ForceDfu}, prn={PacketReceiptNotificationParameter}, disableNotification={DisableNotification}, buttonless={EnableUnsafeExperimentalButtonlessServiceInSecureDfu})";

        private sealed class GattCallback : BluetoothGattCallback
        {
            public readonly TaskCompletionSource<ProfileState> Connected = new TaskCompletionSource<ProfileState>();
            public readonly TaskCompletionSource ServicesDiscovered = new TaskCompletionSource();

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) => Connected.TrySetResult(newState);

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) => ServicesDiscovered.TrySetResult();
        }
    }
}
