// Stand-in for Mono.Android's Android.Bluetooth (adapter, device, GATT client and its callback,
// services, characteristics, descriptors). Calls go to the simulated radio (Android.Simulation.Radio);
// callbacks arrive on worker threads, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth.LE;
using Android.Simulation;
using Java.Util;

namespace Android.Bluetooth
{
    public enum State { Off = 10, TurningOn = 11, On = 12, TurningOff = 13 }
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }
    public enum GattStatus { Success = 0, ReadNotPermitted = 2, WriteNotPermitted = 3, Failure = 257 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    [Flags]
    public enum GattProperty { Read = 2, WriteNoResponse = 4, Write = 8, Notify = 16 }

    public enum GattWriteType { NoResponse = 1, Default = 2 }

    public sealed partial class BluetoothAdapter
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => Radio.IsOn;

        public State State => Radio.IsOn ? State.On : State.Off;

        public BluetoothLeScanner BluetoothLeScanner => Radio.IsOn ? BluetoothLeScanner.Instance : null;

        public BluetoothLeAdvertiser BluetoothLeAdvertiser => Radio.IsOn ? BluetoothLeAdvertiser.Instance : null;

        /// <summary>
        /// The address is not checked in this stub; Android throws IllegalArgumentException for a
        /// malformed address.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(address);
    }

    public sealed class BluetoothDevice
    {
        internal BluetoothDevice(string address) { Address = address; }

        public string Address { get; }

        public string Name => Radio.Find(Address)?.Name;

        public Bond BondState => Radio.Find(Address)?.IsBonded == true ? Bond.Bonded : Bond.None;

        public bool CreateBond() => Radio.SetBond(Address, true);

        /// <summary>Android's hidden removeBond(), reached by apps through reflection.</summary>
        public bool RemoveBond() => Radio.SetBond(Address, false);

        /// <summary>
        /// context and autoConnect are ignored; on Android, true waits for the device instead of
        /// connecting directly.
        /// </summary>
        public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Connect();
            return gatt;
        }

        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;
        public override int GetHashCode() => Address.GetHashCode();
        public override string ToString() => Address;
    }

    public abstract class BluetoothGattCallback
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
    }

    public sealed class BluetoothGatt
    {
        private readonly BluetoothGattCallback _callback;
        private List<BluetoothGattService> _services = new List<BluetoothGattService>();
        private SimulatedPeripheral _peripheral;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            _callback = callback;
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services => _services;

        public bool Connect()
        {
            Task.Run(async () =>
            {
                await Task.Delay(Radio.LatencyInMs);
                _peripheral = Radio.Connect(Device.Address, this);
                _callback.OnConnectionStateChange(this, _peripheral == null ? GattStatus.Failure : GattStatus.Success,
                    _peripheral == null ? ProfileState.Disconnected : ProfileState.Connected);
            });
            return true;
        }

        public void Disconnect()
        {
            var peripheral = _peripheral;
            _peripheral = null;
            peripheral?.Disconnect(this);
            Task.Run(() => _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        public void Close() => _peripheral?.Disconnect(this);

        public bool DiscoverServices()
        {
            var peripheral = _peripheral;
            if (peripheral == null) return false;
            _services = peripheral.Services.Select(s => new BluetoothGattService(this, s.Key,
                s.Value.Select(c => (c.Key, c.Value.Properties)))).ToList();
            Run(() => _callback.OnServicesDiscovered(this, GattStatus.Success));
            return true;
        }

        public BluetoothGattService GetService(UUID uuid) => _services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var peripheral = _peripheral;
            if (peripheral == null) return false;
            Run(() =>
            {
                var value = peripheral.Read(characteristic.Service.Uuid.Guid, characteristic.Uuid.Guid);
                if (value != null) characteristic.SetValue(value);
                _callback.OnCharacteristicRead(this, characteristic, value == null ? GattStatus.ReadNotPermitted : GattStatus.Success);
            });
            return true;
        }

        /// <summary>
        /// Writes are not serialized in this stub. Android returns false while another GATT
        /// operation is pending.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var peripheral = _peripheral;
            if (peripheral == null) return false;
            var value = characteristic.GetValue();
            Run(() =>
            {
                var accepted = peripheral.Write(characteristic.Service.Uuid.Guid, characteristic.Uuid.Guid, value);
                _callback.OnCharacteristicWrite(this, characteristic, accepted ? GattStatus.Success : GattStatus.WriteNotPermitted);
            });
            return true;
        }

        /// <summary>
        /// This stub subscribes at the peripheral at once. On Android, this only enables local
        /// delivery, and the client must also write the configuration descriptor.
        /// </summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            var peripheral = _peripheral;
            if (peripheral == null) return false;
            peripheral.SetNotification(this, characteristic.Service.Uuid.Guid, characteristic.Uuid.Guid, enable);
            return true;
        }

        /// <summary>
        /// Reports success without passing the value to the peripheral.
        /// </summary>
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (_peripheral == null) return false;
            Run(() => _callback.OnDescriptorWrite(this, descriptor, GattStatus.Success));
            return true;
        }

        /// <summary>The peripheral notified a new value.</summary>
        internal void Notify(Guid service, Guid characteristic, byte[] value)
        {
            var c = GetService(new UUID(service))?.GetCharacteristic(new UUID(characteristic));
            if (c == null) return;
            c.SetValue(value);
            _callback.OnCharacteristicChanged(this, c);
        }

        /// <summary>The peripheral went away (switched off, out of range, rebooted).</summary>
        internal void Drop()
        {
            _peripheral = null;
            Task.Run(() => _callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected));
        }

        private static void Run(Action action) => Task.Run(async () => { await Task.Delay(Radio.LatencyInMs); action(); });
    }

    public sealed class BluetoothGattService
    {
        internal BluetoothGattService(BluetoothGatt gatt, Guid uuid, IEnumerable<(Guid Id, GattProperty Properties)> characteristics)
        {
            Uuid = new UUID(uuid);
            Characteristics = characteristics.Select(c => new BluetoothGattCharacteristic(this, c.Id, c.Properties)).ToList();
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public sealed class BluetoothGattCharacteristic
    {
        private byte[] _value;

        internal BluetoothGattCharacteristic(BluetoothGattService service, Guid uuid, GattProperty properties)
        {
            Service = service;
            Uuid = new UUID(uuid);
            Properties = properties;
            Descriptors = new List<BluetoothGattDescriptor> { new BluetoothGattDescriptor(this, UUID.FromString(BluetoothGattDescriptor.ClientCharacteristicConfiguration)) };
        }

        public BluetoothGattService Service { get; }
        public UUID Uuid { get; }
        public GattProperty Properties { get; }
        public GattWriteType WriteType { get; set; } = GattWriteType.Default;
        public IList<BluetoothGattDescriptor> Descriptors { get; }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value) { _value = value; return true; }
    }

    public sealed class BluetoothGattDescriptor
    {
        internal const string ClientCharacteristicConfiguration = "00002902-0000-1000-8000-00805f9b34fb";

        public static readonly byte[] EnableNotificationValue = { 0x01, 0x00 };
        public static readonly byte[] DisableNotificationValue = { 0x00, 0x00 };

        internal BluetoothGattDescriptor(BluetoothGattCharacteristic characteristic, UUID uuid)
        {
            Characteristic = characteristic;
            Uuid = uuid;
        }

        public BluetoothGattCharacteristic Characteristic { get; }
        public UUID Uuid { get; }
        public byte[] Value { get; private set; }

        public bool SetValue(byte[] value) { Value = value; return true; }
    }
}
