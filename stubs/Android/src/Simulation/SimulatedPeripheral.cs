// Stand-in for a Bluetooth LE peripheral in the simulated world: its address, advertisement and
// GATT table (services of characteristics with their values), connections and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Bluetooth;
using Android.Bluetooth.LE;

namespace Android.Simulation
{
    public sealed class SimulatedCharacteristic
    {
        internal SimulatedCharacteristic(GattProperty properties, byte[] value)
        {
            Properties = properties;
            Value = value;
        }

        public GattProperty Properties { get; }

        public byte[] Value { get; set; }

        /// <summary>Runs when a central writes; the written value is stored first.</summary>
        internal Action<byte[]> Written { get; set; }
    }

    public abstract class SimulatedPeripheral
    {
        /// <summary>Bluetooth SIG company id the maker's peripherals put before their manufacturer data.</summary>
        public const ushort CompanyId = 0x0FA2;

        private static int _nextAddress = 1;
        private readonly List<BluetoothGatt> _connections = new List<BluetoothGatt>();
        private readonly HashSet<(BluetoothGatt, Guid, Guid)> _subscriptions = new HashSet<(BluetoothGatt, Guid, Guid)>();
        private readonly DateTime _poweredOnAt = DateTime.UtcNow;

        protected SimulatedPeripheral(byte deviceType, string name, string serialNumber)
        {
            DeviceType = deviceType;
            Name = name;
            SerialNumber = serialNumber;
            Address = $"C0:5A:1E:00:{(_nextAddress >> 8) & 0xFF:X2}:{_nextAddress++ & 0xFF:X2}";
        }

        public string Address { get; }

        /// <summary>The device type code (the value of Zalrevel.Ble's ZalrevelDeviceType) it advertises.</summary>
        public byte DeviceType { get; }

        public string Name { get; set; }

        public string SerialNumber { get; }

        public int Rssi { get; set; } = -60;

        public bool IsBonded { get; set; }

        public bool IsConnected { get { lock (_connections) return _connections.Count > 0; } }

        internal Dictionary<Guid, Dictionary<Guid, SimulatedCharacteristic>> Services { get; set; } = new Dictionary<Guid, Dictionary<Guid, SimulatedCharacteristic>>();

        /// <summary>Milliseconds since the peripheral was switched on (its own clock).</summary>
        protected uint Clock => (uint)(DateTime.UtcNow - _poweredOnAt).TotalMilliseconds;

        /// <summary>
        /// The version a received firmware image carries: its last four numbers (the stand-in
        /// images hold only their file name, e.g. fw_little_anne_main_1_4_2_165.zip); null when it
        /// has fewer.
        /// </summary>
        protected static Version VersionOf(IEnumerable<byte> image)
        {
            var numbers = System.Text.RegularExpressions.Regex.Matches(Encoding.UTF8.GetString(image.ToArray()), @"\d+").Select(m => int.Parse(m.Value)).ToList();
            return numbers.Count < 4 ? null : new Version(numbers[^4], numbers[^3], numbers[^2], numbers[^1]);
        }

        /// <summary>A restart (into the bootloader or new firmware): the change is made, then every link drops.</summary>
        protected void Restart(Action change) => System.Threading.Tasks.Task.Run(async () =>
        {
            await System.Threading.Tasks.Task.Delay(2 * Radio.LatencyInMs);
            change();
            DropAll();
        });

        public static Guid StandardId(ushort id) => Guid.Parse($"0000{id:x4}-0000-1000-8000-00805f9b34fb");

        /// <summary>The maker's own services and characteristics: 5a1eSSCC-... (SS = service, CC = characteristic).</summary>
        public static Guid CustomId(ushort id) => Guid.Parse($"5a1e{id:x4}-1d2c-4f5b-8e3a-6b7c8d9e0f10");

        protected SimulatedCharacteristic Serve(Guid service, Guid characteristic, GattProperty properties, byte[] value, Action<byte[]> written = null)
        {
            if (!Services.TryGetValue(service, out var characteristics))
                Services[service] = characteristics = new Dictionary<Guid, SimulatedCharacteristic>();
            return characteristics[characteristic] = new SimulatedCharacteristic(properties, value) { Written = written };
        }

        public SimulatedCharacteristic Characteristic(Guid service, Guid characteristic)
            => Services.TryGetValue(service, out var c) && c.TryGetValue(characteristic, out var found) ? found : null;

        /// <summary>The raw advertisement (AD structures) sent in the next advertising interval.</summary>
        internal abstract byte[] NextAdvertisement();

        /// <summary>Heard an advertisement from the phone.</summary>
        internal virtual void OnPhoneAdvertisement(AdvertiseData data) { }

        /// <summary>Flags, complete local name and manufacturer data (company id, device type, status, payload).</summary>
        protected byte[] Advertisement(byte status, params byte[] payload)
        {
            var name = Encoding.UTF8.GetBytes(Name ?? "");
            var manufacturerData = new byte[] { CompanyId & 0xFF, CompanyId >> 8, DeviceType, status }.Concat(payload).ToArray();
            return new byte[] { 2, 0x01, 0x06, (byte)(name.Length + 1), 0x09 }.Concat(name)
                .Concat(new[] { (byte)(manufacturerData.Length + 1), (byte)0xFF }).Concat(manufacturerData).ToArray();
        }

        internal void Accept(BluetoothGatt gatt)
        {
            lock (_connections) _connections.Add(gatt);
        }

        internal void Disconnect(BluetoothGatt gatt)
        {
            lock (_connections)
            {
                _connections.Remove(gatt);
                _subscriptions.RemoveWhere(s => s.Item1 == gatt);
            }
        }

        internal void DropAll()
        {
            List<BluetoothGatt> connections;
            lock (_connections)
            {
                connections = _connections.ToList();
                _connections.Clear();
                _subscriptions.Clear();
            }
            foreach (var gatt in connections) gatt.Drop();
        }

        internal byte[] Read(Guid service, Guid characteristic)
        {
            var c = Characteristic(service, characteristic);
            return c != null && c.Properties.HasFlag(GattProperty.Read) ? c.Value ?? new byte[0] : null;
        }

        internal bool Write(Guid service, Guid characteristic, byte[] value)
        {
            var c = Characteristic(service, characteristic);
            if (c == null || !(c.Properties.HasFlag(GattProperty.Write) || c.Properties.HasFlag(GattProperty.WriteNoResponse))) return false;
            c.Value = value;
            c.Written?.Invoke(value);
            return true;
        }

        internal void SetNotification(BluetoothGatt gatt, Guid service, Guid characteristic, bool enable)
        {
            lock (_connections)
            {
                if (enable) _subscriptions.Add((gatt, service, characteristic));
                else _subscriptions.Remove((gatt, service, characteristic));
            }
        }

        /// <summary>Stores the value and sends it to every central that enabled notifications.</summary>
        protected void Notify(Guid service, Guid characteristic, byte[] value)
        {
            var c = Characteristic(service, characteristic);
            if (c != null) c.Value = value;
            List<BluetoothGatt> subscribers;
            lock (_connections) subscribers = _subscriptions.Where(s => s.Item2 == service && s.Item3 == characteristic).Select(s => s.Item1).ToList();
            foreach (var gatt in subscribers) gatt.Notify(service, characteristic, value);
        }
    }
}
