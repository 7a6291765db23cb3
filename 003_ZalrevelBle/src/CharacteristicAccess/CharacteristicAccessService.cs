using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.CharacteristicAccess
{
    /// <summary>A characteristic found on a connected device.</summary>
    public class Characteristic
    {
        internal Characteristic(Device device, CharacteristicAccessService access, BluetoothGattCharacteristic native)
        {
            Device = device;
            Access = access;
            Native = native;
        }

        public Device Device { get; }

        public CharacteristicAccessService Access { get; }

        internal BluetoothGattCharacteristic Native { get; }

        public override string ToString() => $"{Device} > {Access.ServiceName} > {Access.CharacteristicName} ({Access.CharacteristicId})";
    }

    /// <summary>Names one characteristic of one service; the typed subclass reads, writes and subscribes it on a device.</summary>
    public class CharacteristicAccessService
    {
        public CharacteristicAccessService(string serviceName, Guid serviceId, string characteristicName, Guid characteristicId)
        {
            ServiceName = serviceName;
            ServiceId = serviceId;
            CharacteristicName = characteristicName;
            CharacteristicId = characteristicId;
        }

        public string ServiceName { get; }
        public Guid ServiceId { get; }
        public string CharacteristicName { get; }
        public Guid CharacteristicId { get; }

        /// <summary>
        /// Both checks answer false when the device is null or not connected, because
        /// FindCharacteristicAsync then yields null.
        /// </summary>
        public async Task<bool> HasCharacteristicAsync(Device device)
            => device != null && await device.FindCharacteristicAsync(this) != null;

        public async Task<bool> CanReadAsync(Device device)
            => device != null && (await device.FindCharacteristicAsync(this))?.Native.Properties.HasFlag(GattProperty.Read) == true;
    }

    public class CharacteristicAccessService<T> : CharacteristicAccessService, ILoggableObject
    {
        /// <summary>
        /// ReTryReadAsync and ReTryWriteAsync make at most this many attempts.
        /// </summary>
        private const int Attempts = 3;

        public CharacteristicAccessService(string serviceName, Guid serviceId, string characteristicName, Guid characteristicId)
            : base(serviceName, serviceId, characteristicName, characteristicId)
        {
        }

        public async Task<T> ReadAsync(Device device) => ValueCodec.Decode<T>(await device.ReadAsync(this));

        /// <summary>Returns default (null) instead of throwing when the read fails.</summary>
        public async Task<T> TryReadAsync(Device device)
        {
            try
            {
                return await ReadAsync(device);
            }
            catch (Exception ex)
            {
                this.Warn($"{CharacteristicName} on {device} : {ex.Message}");
                return default;
            }
        }

        /// <summary>Reads up to three times; after the last failure throws, or returns default when throwOnFailure is false.</summary>
        public async Task<T> ReTryReadAsync(Device device, bool throwOnFailure = true)
        {
            // The loop ends only by returning a value, returning default, or letting the last
            // exception through.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return await ReadAsync(device);
                }
                catch (Exception ex) when (attempt < Attempts || !throwOnFailure)
                {
                    if (attempt >= Attempts) return default;
                    this.Warn($"{CharacteristicName} on {device}, attempt {attempt} : {ex.Message}");
                }
            }
        }

        public Task WriteAsync(Device device, T value, bool withResponse = true)
            => device.WriteAsync(this, ValueCodec.Encode(value), withResponse);

        public async Task<bool> TryWriteAsync(Device device, T value, bool withResponse = true)
        {
            try
            {
                await WriteAsync(device, value, withResponse);
                return true;
            }
            catch (Exception ex)
            {
                this.Warn($"{CharacteristicName} on {device} : {ex.Message}");
                return false;
            }
        }

        public async Task ReTryWriteAsync(Device device, T value)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    await WriteAsync(device, value);
                    return;
                }
                catch (Exception ex) when (attempt < Attempts)
                {
                    this.Warn($"{CharacteristicName} on {device}, attempt {attempt} : {ex.Message}");
                }
            }
        }

        /// <summary>Enables notifications (once per device and characteristic) and passes each decoded value to the handler.</summary>
        public async Task<bool> TrySubscribeAsync(Device device, Action<T> handler)
        {
            try
            {
                // The raw handler is stored as the key for TryUnsubscribeAsync, and only the
                // wrapping lambda decodes. Unsubscribing must therefore pass the same handler
                // instance.
                await device.SubscribeAsync(this, handler, bytes => handler(ValueCodec.Decode<T>(bytes)));
                return true;
            }
            catch (Exception ex)
            {
                this.Warn($"{CharacteristicName} on {device} : {ex.Message}");
                return false;
            }
        }

        public async Task<bool> TryUnsubscribeAsync(Device device, Action<T> handler)
        {
            try
            {
                await device.UnsubscribeAsync(this, handler);
                return true;
            }
            catch (Exception ex)
            {
                this.Warn($"{CharacteristicName} on {device} : {ex.Message}");
                return false;
            }
        }
    }

    /// <summary>
    /// Little-endian value layouts: numbers and enums by their size, bool as one byte, string as
    /// UTF-8, a value class as its public settable properties in declaration order, a list as its
    /// items up to the end. Missing trailing bytes read as zero.
    /// </summary>
    internal static class ValueCodec
    {
        /// <summary>
        /// Null bytes decode like an empty array: numbers come out zero, and strings and lists come
        /// out empty.
        /// </summary>
        public static T Decode<T>(byte[] bytes)
        {
            var index = 0;
            return (T)Read(typeof(T), bytes ?? new byte[0], ref index);
        }

        public static byte[] Encode<T>(T value)
        {
            var bytes = new List<byte>();
            Write(typeof(T), value, bytes);
            return bytes.ToArray();
        }

        private static IEnumerable<PropertyInfo> Fields(Type type)
            => type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).OrderBy(p => p.MetadataToken);

        private static object Read(Type type, byte[] bytes, ref int index)
        {
            // A string or a byte[] takes every remaining byte, and a string also drops trailing
            // NULs. Either can therefore only be the last field.
            if (type == typeof(string))
            {
                var text = Encoding.UTF8.GetString(bytes, index, bytes.Length - index).TrimEnd('\0');
                index = bytes.Length;
                return text;
            }
            if (type == typeof(byte[]))
            {
                var rest = bytes.Skip(index).ToArray();
                index = bytes.Length;
                return rest;
            }
            if (type.IsEnum)
                return Enum.ToObject(type, Read(Enum.GetUnderlyingType(type), bytes, ref index));
            // A list reads items until the bytes run out, so it too must come last.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                while (index < bytes.Length)
                    list.Add(Read(type.GetGenericArguments()[0], bytes, ref index));
                return list;
            }
            if (type.IsClass)
            {
                // Classes need a parameterless constructor for Activator.CreateInstance.
                var value = Activator.CreateInstance(type);
                foreach (var field in Fields(type))
                    field.SetValue(value, Read(field.PropertyType, bytes, ref index));
                return value;
            }

            // bool is read as one byte because Marshal.SizeOf reports it as 4.
            var size = type == typeof(bool) ? 1 : System.Runtime.InteropServices.Marshal.SizeOf(type);
            var buffer = new byte[8];
            // Bytes past the end read as zero, and the index still advances by the full size. For
            // example, an int from {0x01, 0x02} reads 0x0201 = 513 and moves the index by 4.
            for (var i = 0; i < size; i++, index++)
                buffer[i] = index < bytes.Length ? bytes[index] : (byte)0;
            return type == typeof(bool) ? buffer[0] != 0
                : type == typeof(byte) ? buffer[0]
                : type == typeof(sbyte) ? (sbyte)buffer[0]
                : type == typeof(short) ? BitConverter.ToInt16(buffer, 0)
                : type == typeof(ushort) ? BitConverter.ToUInt16(buffer, 0)
                : type == typeof(int) ? BitConverter.ToInt32(buffer, 0)
                : type == typeof(uint) ? BitConverter.ToUInt32(buffer, 0)
                : type == typeof(long) ? BitConverter.ToInt64(buffer, 0)
                : type == typeof(float) ? BitConverter.ToSingle(buffer, 0)
                : (object)BitConverter.ToUInt64(buffer, 0);
        }

        private static void Write(Type type, object value, List<byte> bytes)
        {
            // Matching is on the runtime value. A boxed enum matches none of the numeric cases and
            // is written as its underlying type.
            switch (value)
            {
                // Strings are written without a terminator or length, relying on being the last
                // field.
                case string text: bytes.AddRange(Encoding.UTF8.GetBytes(text)); return;
                case byte[] raw: bytes.AddRange(raw); return;
                case bool flag: bytes.Add((byte)(flag ? 1 : 0)); return;
                case byte b: bytes.Add(b); return;
                case sbyte sb: bytes.Add((byte)sb); return;
                case short s: bytes.AddRange(BitConverter.GetBytes(s)); return;
                case ushort us: bytes.AddRange(BitConverter.GetBytes(us)); return;
                case int i: bytes.AddRange(BitConverter.GetBytes(i)); return;
                case uint ui: bytes.AddRange(BitConverter.GetBytes(ui)); return;
                case long l: bytes.AddRange(BitConverter.GetBytes(l)); return;
                case float f: bytes.AddRange(BitConverter.GetBytes(f)); return;
                case Enum e: Write(Enum.GetUnderlyingType(type), Convert.ChangeType(e, Enum.GetUnderlyingType(type)), bytes); return;
            }
            // Anything else is written as its settable properties, in the same order Read uses.
            foreach (var field in Fields(type))
                Write(field.PropertyType, field.GetValue(value), bytes);
        }
    }
}
