using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using Zalrevel.McuMgr.Common.Events;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Enums;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Events;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Exceptions;

namespace Zalrevel.McuMgr.FirmwareInstaller
{
    /// <summary>
    /// McuMgr firmware installation over the SMP GATT service. Each request is an SMP frame
    /// (op, flags, length, group, sequence, command id; the payload in plain little-endian fields)
    /// written to the SMP characteristic; the device answers with a notification carrying the same
    /// group, sequence and command id, a return code first.
    /// </summary>
    public class FirmwareInstaller : IFirmwareInstaller
    {
        private static readonly UUID SmpService = UUID.FromString("8d53dc1d-1db7-4cd3-868b-8a527460aa84");
        private static readonly UUID SmpCharacteristic = UUID.FromString("da2e7828-fbce-4e01-ae9e-261174997c48");
        private const byte OpWrite = 2, GroupOs = 0, GroupImage = 1, IdImageState = 0, IdImageUpload = 1, IdReset = 5;
        /// <summary>
        /// Each upload write is 8 header bytes, 8 bytes of offset and total length, and at most 128
        /// image bytes, so at most 144 bytes.
        /// </summary>
        private const int ChunkSize = 128;

        private readonly BluetoothDevice _bluetoothDevice;
        private readonly Callback _callback = new Callback();
        private BluetoothGatt _gatt;
        private BluetoothGattCharacteristic _characteristic;
        /// <summary>
        /// Wraps from 255 to 0; answers are matched to requests by this byte.
        /// </summary>
        private byte _sequence;
        /// <summary>
        /// Set by Disconnect so that the failure it causes is reported as a cancellation.
        /// </summary>
        private bool _cancelled;

        public FirmwareInstaller(BluetoothDevice bluetoothDevice)
        {
            _bluetoothDevice = bluetoothDevice;
        }

        public event EventHandler<LogEmittedEventArgs> LogEmitted;
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<FirmwareUploadProgressPercentageAndDataThroughputChangedEventArgs> FirmwareUploadProgressPercentageAndDataThroughputChanged;

        public async Task InstallAsync(byte[] data, EFirmwareInstallationMode mode, int? estimatedSwapTimeInMilliseconds = null, int? windowCapacity = null, int? memoryAlignment = null, int? pipelineDepth = null, int? byteAlignment = null)
        {
            // Cleared so that a Disconnect from an earlier run does not turn this run into a
            // cancellation.
            _cancelled = false;
            try
            {
                SetState(EFirmwareInstallationState.Idle);
                _gatt = _bluetoothDevice.ConnectGatt(Android.App.Application.Context, false, _callback);
                // Each wait gives up after 10 seconds with a TimeoutException. Discovery is
                // started only once connected, and its result arrives through the callback.
                if (await _callback.Connected.Task.WaitAsync(TimeSpan.FromSeconds(10)) != ProfileState.Connected || !_gatt.DiscoverServices())
                    throw new InvalidOperationException($"Could not connect to '{_bluetoothDevice.Address}'");

                SetState(EFirmwareInstallationState.Validating);
                // The service list is read only after discovery has reported back.
                await _callback.ServicesDiscovered.Task.WaitAsync(TimeSpan.FromSeconds(10));
                _characteristic = _gatt.GetService(SmpService)?.GetCharacteristic(SmpCharacteristic)
                    ?? throw new InvalidOperationException($"'{_bluetoothDevice.Address}' offers no McuMgr service");
                // Answers arrive as notifications, so these must be on before the first request.
                _gatt.SetCharacteristicNotification(_characteristic, true);
                // Checked after connecting, so an empty image still opens and closes a connection
                // before ending in Error.
                if (data == null || data.Length == 0)
                    throw new ArgumentException("The firmware image is empty", nameof(data));

                SetState(EFirmwareInstallationState.Uploading);
                // The offset advances by what the device acknowledges, not by the chunk length. A
                // 300-byte image that is fully acknowledged goes out as 128, 128 and 44 bytes at
                // offsets 0, 128 and 256.
                for (var offset = 0; offset < data.Length;)
                {
                    var chunk = data.Skip(offset).Take(ChunkSize);
                    var answer = await RequestAsync(GroupImage, IdImageUpload, BitConverter.GetBytes(offset).Concat(BitConverter.GetBytes(data.Length)).Concat(chunk).ToArray());
                    // Byte 0 of the answer is the return code, so the next offset is in bytes 1 to
                    // 4.
                    offset = BitConverter.ToInt32(answer, 1);
                    // An offset of 256 in a 300-byte image gives 85.
                    FirmwareUploadProgressPercentageAndDataThroughputChanged?.Invoke(this, new FirmwareUploadProgressPercentageAndDataThroughputChangedEventArgs(offset * 100 / data.Length));
                }

                if (mode != EFirmwareInstallationMode.ConfirmOnly)
                {
                    SetState(EFirmwareInstallationState.Testing);
                    // Payload 0 asks for a test; the confirm request below sends 1.
                    await RequestAsync(GroupImage, IdImageState, new byte[] { 0 });
                }
                if (mode != EFirmwareInstallationMode.TestOnly)
                {
                    SetState(EFirmwareInstallationState.Confirming);
                    await RequestAsync(GroupImage, IdImageState, new byte[] { 1 });
                }

                SetState(EFirmwareInstallationState.Resetting);
                // Complete is set only after the device has answered the reset.
                await RequestAsync(GroupOs, IdReset, new byte[0]);
                SetState(EFirmwareInstallationState.Complete);
            }
            catch (Exception) when (_cancelled)
            {
                // Once Disconnect was called, any failure, a timeout or a refused command alike,
                // is replaced by a cancellation.
                SetState(EFirmwareInstallationState.Cancelled);
                throw new FirmwareInstallationCancelledException();
            }
            catch (Exception e)
            {
                Log("Error", e.Message);
                SetState(EFirmwareInstallationState.Error);
                // A bare throw keeps the original stack trace.
                throw;
            }
            finally
            {
                // Runs on success, on error and on cancellation alike.
                _gatt?.Close();
            }
        }

        /// <summary>Closes the connection; an installation still running ends cancelled.</summary>
        public void Disconnect()
        {
            _cancelled = true;
            // _gatt is null before the first installation. The disconnect callback fails the
            // pending request at once instead of leaving it to time out.
            _gatt?.Disconnect();
        }

        private async Task<byte[]> RequestAsync(byte group, byte id, byte[] payload)
        {
            var sequence = _sequence++;
            // Registered before the write, so a fast notification cannot complete the previous
            // request's source.
            var answer = _callback.ExpectAnswer();
            // The header's length is big-endian in bytes 2 and 3, and the group sits in byte 5
            // with byte 4 zero. A 144-byte upload payload gives 0x00, 0x90.
            _characteristic.SetValue(new byte[] { OpWrite, 0, (byte)(payload.Length >> 8), (byte)payload.Length, 0, group, sequence, id }.Concat(payload).ToArray());
            if (!_gatt.WriteCharacteristic(_characteristic))
                throw new InvalidOperationException($"'{_bluetoothDevice.Address}' is disconnected");

            var frame = await answer.WaitAsync(TimeSpan.FromSeconds(10));
            // Byte 8 is the return code, the first payload byte; anything but 0 is a refusal.
            if (frame[5] != group || frame[6] != sequence || frame[7] != id || frame[8] != 0)
                throw new InvalidOperationException($"'{_bluetoothDevice.Address}' refused command {group}/{id} (return code {frame[8]})");
            // Starts at the return code, so callers read their fields from index 1.
            return frame.Skip(8).ToArray();
        }

        private void SetState(EFirmwareInstallationState state)
        {
            Log("Info", state.ToString());
            StateChanged?.Invoke(this, new StateChangedEventArgs(state));
        }

        private void Log(string level, string message)
            => LogEmitted?.Invoke(this, new LogEmittedEventArgs(level, "FirmwareInstaller", _bluetoothDevice.Address, message));

        /// <summary>
        /// Its methods run on Bluetooth worker threads. TrySet calls let repeated callbacks pass
        /// without throwing.
        /// </summary>
        private sealed class Callback : BluetoothGattCallback
        {
            private TaskCompletionSource<byte[]> _answer;

            public readonly TaskCompletionSource<ProfileState> Connected = new TaskCompletionSource<ProfileState>();
            public readonly TaskCompletionSource ServicesDiscovered = new TaskCompletionSource();

            /// <summary>
            /// Only the latest request's source receives notifications.
            /// </summary>
            public Task<byte[]> ExpectAnswer() => (_answer = new TaskCompletionSource<byte[]>()).Task;

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                // Only the first state change completes Connected; later ones are ignored here.
                Connected.TrySetResult(newState);
                if (newState == ProfileState.Disconnected)
                    _answer?.TrySetException(new InvalidOperationException($"'{gatt.Device.Address}' disconnected"));
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) => ServicesDiscovered.TrySetResult();

            /// <summary>
            /// Any notification completes the pending request; its header is checked by
            /// RequestAsync.
            /// </summary>
            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) => _answer?.TrySetResult(characteristic.GetValue());
        }
    }
}
