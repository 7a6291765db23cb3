using System;
using System.Collections.Generic;
using System.Text;

namespace Zalrevel.Helpers
{
    /// <summary>Builds a byte array; multi-byte values are written little-endian.</summary>
    public class ByteArrayBuilder
    {
        /// <summary>
        /// Bytes accumulate in order; ToByteArray copies them out, and the builder stays usable.
        /// </summary>
        private readonly List<byte> _bytes = new List<byte>();

        public ByteArrayBuilder Append(byte value)
        {
            _bytes.Add(value);
            return this;
        }

        /// <summary>
        /// True is written as 1, false as 0.
        /// </summary>
        public ByteArrayBuilder Append(bool value) => Append((byte)(value ? 1 : 0));

        /// <summary>One ASCII byte.</summary>
        public ByteArrayBuilder Append(char value) => Append((byte)value);

        /// <summary>
        /// Written as the same bit pattern: -2 gives 0xFE, 0xFF.
        /// </summary>
        public ByteArrayBuilder Append(short value) => Append((ushort)value);

        /// <summary>
        /// Low byte first: 0x1234 gives 0x34, 0x12.
        /// </summary>
        public ByteArrayBuilder Append(ushort value) => Append((byte)value).Append((byte)(value >> 8));

        public ByteArrayBuilder Append(byte[] value)
        {
            // A null array adds nothing.
            if (value != null)
                _bytes.AddRange(value);
            return this;
        }

        /// <summary>As many bytes as the enum's underlying type holds.</summary>
        public ByteArrayBuilder Append(Enum value)
        {
            // An int-based enum writes 4 bytes, a byte-based one 1, low byte first.
            var size = System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(value.GetType()));
            var number = Convert.ToUInt64(value);
            for (var i = 0; i < size; i++)
                Append((byte)(number >> (8 * i)));
            return this;
        }

        /// <summary>
        /// Null writes nothing. Characters outside ASCII become '?'.
        /// </summary>
        public ByteArrayBuilder AppendInAscii(string value) => Append(Encoding.ASCII.GetBytes(value ?? string.Empty));

        public byte[] ToByteArray() => _bytes.ToArray();
    }
}
