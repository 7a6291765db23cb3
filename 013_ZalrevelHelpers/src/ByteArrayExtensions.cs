using System;
using System.Linq;
using System.Text;

namespace Zalrevel.Helpers
{
    /// <summary>
    /// Readers of byte arrays: multi-byte values are little-endian. The "ref" forms move the index
    /// past what they read; the "OrDefault" forms give the default when the bytes are missing
    /// (and still move the index).
    /// </summary>
    public static class ByteArrayExtensions
    {
        public static byte ToByte(this byte[] bytes, int index) => bytes[index];

        public static byte ToByte(this byte[] bytes, ref int index) => bytes[index++];

        public static byte ToByteOrDefault(this byte[] bytes, int index) => index < bytes.Length ? bytes[index] : default;

        public static byte ToByteOrDefault(this byte[] bytes, ref int index) => bytes.ToByteOrDefault(index++);

        public static sbyte ToSByte(this byte[] bytes, int index) => (sbyte)bytes[index];

        public static sbyte ToSByteOrDefault(this byte[] bytes, int index) => (sbyte)bytes.ToByteOrDefault(index);

        public static bool ToBoolean(this byte[] bytes, int index) => bytes[index] != 0;

        public static bool ToBoolean(this byte[] bytes, ref int index) => bytes[index++] != 0;

        public static bool ToBooleanOrDefault(this byte[] bytes, int index) => bytes.ToByteOrDefault(index) != 0;

        public static short ToInt16(this byte[] bytes, int index) => (short)bytes.ToUInt16(index);

        public static short ToInt16(this byte[] bytes, ref int index) => (short)bytes.ToUInt16(ref index);

        public static ushort ToUInt16(this byte[] bytes, int index) => (ushort)(bytes[index] | bytes[index + 1] << 8);

        public static ushort ToUInt16(this byte[] bytes, ref int index)
        {
            var value = bytes.ToUInt16(index);
            index += 2;
            return value;
        }

        public static ushort ToUInt16OrDefault(this byte[] bytes, int index) => index + 2 <= bytes.Length ? bytes.ToUInt16(index) : default;

        public static int ToInt32(this byte[] bytes, int index) => (int)bytes.ToUInt32(index);

        public static uint ToUInt32(this byte[] bytes, int index)
            => (uint)(bytes[index] | bytes[index + 1] << 8 | bytes[index + 2] << 16 | bytes[index + 3] << 24);

        public static uint ToUInt32(this byte[] bytes, ref int index)
        {
            var value = bytes.ToUInt32(index);
            index += 4;
            return value;
        }

        /// <summary>Reads as many bytes as the enum's underlying type holds.</summary>
        public static T ToEnum<T>(this byte[] bytes, int index) where T : struct, Enum
        {
            var size = System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(typeof(T)));
            ulong value = 0;
            for (var i = 0; i < size; i++)
                value |= (ulong)bytes[index + i] << (8 * i);
            return (T)Enum.ToObject(typeof(T), value);
        }

        public static T ToEnum<T>(this byte[] bytes, ref int index) where T : struct, Enum
        {
            var value = bytes.ToEnum<T>(index);
            index += System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(typeof(T)));
            return value;
        }

        public static T ToEnumOrDefault<T>(this byte[] bytes, int index, T defaultValue) where T : struct, Enum
            => index + System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(typeof(T))) <= bytes.Length ? bytes.ToEnum<T>(index) : defaultValue;

        /// <summary>Reads the rest of the array, or length bytes, as UTF-8.</summary>
        public static string ToUtf8String(this byte[] bytes, ref int index, int? length = null)
        {
            var count = length ?? bytes.Length - index;
            var value = Encoding.UTF8.GetString(bytes, index, count);
            index += count;
            return value;
        }

        public static string ToAsciiString(this byte[] bytes) => Encoding.ASCII.GetString(bytes);

        /// <summary>Hex bytes, e.g. "[0A-FF-00] (3)".</summary>
        public static string ToDebugString(this byte[] bytes)
            => bytes == null ? "null" : $"[{BitConverter.ToString(bytes)}] ({bytes.Length})";

        /// <summary>The 8 bits, most significant first: 0x05 gives "00000101".</summary>
        public static string ToBitsString(this byte value) => Convert.ToString(value, 2).PadLeft(8, '0');

        /// <summary>
        /// The value of the bits from firstBitInc to lastBitInc (both included) of a bit string whose
        /// first character is bit 0.
        /// </summary>
        public static byte ToByteFromBitsString(this char[] bits, int firstBitInc, int lastBitInc)
        {
            var value = 0;
            for (var i = lastBitInc; i >= firstBitInc; i--)
                value = value << 1 | (bits[i] == '1' ? 1 : 0);
            return (byte)value;
        }

        public static byte GetUpperNibbleBitsAsNewByte(this byte value) => (byte)(value >> 4);

        public static byte GetLowerNibbleBitsAsNewByte(this byte value) => (byte)(value & 0x0F);

        /// <summary>Drops the NUL padding and other control characters, then the surrounding blanks.</summary>
        public static string SanitizeSerialNumber(this string serialNumber)
            => new string(serialNumber.Where(c => !char.IsControl(c)).ToArray()).Trim();
    }
}
