using System;
using System.IO;
using System.Linq;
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
    /// device offers the service, restarts it into its bootloader through the buttonless DFU
    /// characteristic where it has one, then creates the image on the control point, sends the
    /// package file through the packet characteristic and executes it, after which the device
    /// restarts into it. Reports its state, progress and errors; Task completes when the device
    /// has restarted and faults when the upload fails.
    /// </summary>
    public class DfuInstallation
    {
        private static readonly UUID SecureDfuService = UUID.FromString("0000fe59-0000-1000-8000-00805f9b34fb");
        private static readonly UUID ControlPoint = UUID.FromString("8ec90001-f315-4f60-9fb8-838830daea50");
        private static readonly UUID Packet = UUID.FromString("8ec90002-f315-4f60-9fb8-838830daea50");
        private static readonly UUID ButtonlessDfu = UUID.FromString("8ec90003-f315-4f60-9fb8-838830daea50");
        /// <summary>
        /// Applies to each wait on its own: connecting, discovery, every write and every
        /// disconnect.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The default ATT MTU of 23 bytes less the 3-byte write header; a 1000-byte image goes as
        /// 50 writes.
        /// </summary>
        private const int PacketSize = 20;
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

        /// <summary>
        /// Returns at once; the outcome is read from Task or the events.
        /// </summary>
        public void Start() => _ = RunAsync();

        private async Task RunAsync()
        {
            if (!File.Exists(FilePath))
            {
                Fail(DfuError.FileNotFound, $"Firmware file '{FilePath}' not found");
                return;
            }

            var image = File.ReadAllBytes(FilePath);
            BluetoothGatt gatt = null;
            try
            {
                StateChanged?.Invoke(this, DfuState.Connecting);
                // gatt is set as soon as ConnectGatt returns, so the finally block can disconnect
                // even when ConnectAsync throws later.
                var (callback, service) = await ConnectAsync(g => gatt = g);
                StateChanged?.Invoke(this, DfuState.Starting);
                var buttonless = service.GetCharacteristic(ButtonlessDfu);
                // Both the characteristic and the opt-in are needed; otherwise the upload goes to
                // the current connection.
                if (buttonless != null && EnableUnsafeExperimentalButtonlessServiceInSecureDfu)
                {
                    StateChanged?.Invoke(this, DfuState.EnablingDfuMode);
                    await callback.WriteAsync(gatt, buttonless, new byte[] { 0x01 }, false);
                    // The device drops the link to restart; the callback's completion sources
                    // complete only once, so reconnecting makes a new callback.
                    await callback.Disconnected.Task.WaitAsync(Timeout);
                    gatt.Close();
                    (callback, service) = await ConnectAsync(g => gatt = g);
                }

                var controlPoint = service.GetCharacteristic(ControlPoint);
                var packet = service.GetCharacteristic(Packet);
                // Checked after any reconnect, against the service of the connection that takes
                // the upload.
                if (controlPoint == null || packet == null)
                    throw new DfuFailure(DfuError.DeviceNotSupported, $"'{DeviceId}' has no DFU bootloader");
                // Answers to awaited writes arrive as characteristic changes, so notifications are
                // switched on before the first control point write.
                gatt.SetCharacteristicNotification(controlPoint, true);

                StateChanged?.Invoke(this, DfuState.Uploading);
                ProgressChanged?.Invoke(this, new DfuProgressChangedEventArgs(0));
                // BitConverter gives the length in machine order; on little-endian hardware a
                // 1000-byte image sends 01 02 E8 03 00 00.
                await callback.WriteAsync(gatt, controlPoint, new byte[] { 0x01, 0x02 }.Concat(BitConverter.GetBytes(image.Length)).ToArray(), true);
                // A 1005-byte image takes 51 writes, the last one 5 bytes long.
                for (var offset = 0; offset < image.Length; offset += PacketSize)
                {
                    await callback.WriteAsync(gatt, packet, image.Skip(offset).Take(PacketSize).ToArray(), false);
                    // Math.Min keeps the last short chunk at 1.0: 1005/1005 rather than 1020/1005.
                    ProgressChanged?.Invoke(this, new DfuProgressChangedEventArgs(Math.Min(offset + PacketSize, image.Length) / (double)image.Length));
                }

                StateChanged?.Invoke(this, DfuState.Validating);
                // Once this is answered the device restarts, so the disconnect that follows counts
                // as success.
                await callback.WriteAsync(gatt, controlPoint, new byte[] { 0x04 }, true);
                StateChanged?.Invoke(this, DfuState.Disconnecting);
                await callback.Disconnected.Task.WaitAsync(Timeout);
                StateChanged?.Invoke(this, DfuState.Completed);
                _completion.TrySetResult();
            }
            catch (DfuFailure failure)
            {
                Fail(failure.Error, failure.Message);
            }
            catch (TimeoutException)
            {
                Fail(DfuError.DeviceDisconnected, $"'{DeviceId}' did not answer");
            }
            finally
            {
                gatt?.Disconnect();
            }
        }

        private async Task<(GattCallback, BluetoothGattService)> ConnectAsync(Action<BluetoothGatt> connecting)
        {
            var callback = new GattCallback(DeviceId);
            // autoConnect false asks for a direct connection now rather than waiting for the
            // device to appear.
            var gatt = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(DeviceId).ConnectGatt(Android.App.Application.Context, false, callback);
            connecting(gatt);
            // The first state change decides; a Disconnected there, or a discovery that cannot
            // start, fails the connection.
            if (await callback.Connected.Task.WaitAsync(Timeout) != ProfileState.Connected || !gatt.DiscoverServices())
                throw new DfuFailure(DfuError.DeviceDisconnected, $"Could not connect to '{DeviceId}'");

            await callback.ServicesDiscovered.Task.WaitAsync(Timeout);
            return (callback, gatt.GetService(SecureDfuService) ?? throw new DfuFailure(DfuError.DeviceNotSupported, $"'{DeviceId}' offers no DFU service"));
        }

        private void Fail(DfuError error, string message)
        {
            // Event, then Error state, then the faulted Task, so event handlers see the error
            // before Task faults.
            ErrorOccured?.Invoke(this, new DfuErrorEventArgs(error, message));
            StateChanged?.Invoke(this, DfuState.Error);
            _completion.TrySetException(new Exception(message));
        }

        public string ToDebugString() => $"DFU of '{FilePath}' on {DeviceId} (force={ForceDfu}, prn={PacketReceiptNotificationParameter}, disableNotification={DisableNotification}, buttonless={EnableUnsafeExperimentalButtonlessServiceInSecureDfu})";

        private sealed class DfuFailure : Exception
        {
            public DfuFailure(DfuError error, string message) : base(message) => Error = error;

            public DfuError Error { get; }
        }

        private sealed class GattCallback : BluetoothGattCallback
        {
            private readonly string _deviceId;
            private TaskCompletionSource _operation;
            private BluetoothGattCharacteristic _written;
            private bool _awaitsAnswer;

            public GattCallback(string deviceId) => _deviceId = deviceId;

            public readonly TaskCompletionSource<ProfileState> Connected = new TaskCompletionSource<ProfileState>();
            public readonly TaskCompletionSource ServicesDiscovered = new TaskCompletionSource();
            public readonly TaskCompletionSource Disconnected = new TaskCompletionSource();

            /// <summary>Writes the value; completes when the write is acknowledged, or with awaitsAnswer when the characteristic notifies its answer.</summary>
            public Task WriteAsync(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value, bool awaitsAnswer)
            {
                _awaitsAnswer = awaitsAnswer;
                _written = characteristic;
                var operation = _operation = new TaskCompletionSource();
                characteristic.SetValue(value);
                // false means Android could not start the write, for instance while another GATT
                // operation is pending.
                if (!gatt.WriteCharacteristic(characteristic))
                    throw new DfuFailure(DfuError.DeviceDisconnected, $"'{_deviceId}' disconnected");
                return operation.Task.WaitAsync(Timeout);
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                // Only the first state change sets Connected; later ones matter only when they are
                // a disconnect.
                Connected.TrySetResult(newState);
                if (newState != ProfileState.Disconnected)
                    return;
                Disconnected.TrySetResult();
                // A write still waiting when the link drops fails at once instead of running into
                // the timeout.
                _operation?.TrySetException(new DfuFailure(DfuError.DeviceDisconnected, $"'{_deviceId}' disconnected"));
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) => ServicesDiscovered.TrySetResult();

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
            {
                // The acknowledgement of an answered write may come after the next write began: it is not that one's.
                if (!_awaitsAnswer && characteristic == _written) _operation?.TrySetResult();
            }

            /// <summary>
            /// Any notification completes the pending write, whichever characteristic sent it.
            /// </summary>
            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) => _operation?.TrySetResult();
        }
    }
}
