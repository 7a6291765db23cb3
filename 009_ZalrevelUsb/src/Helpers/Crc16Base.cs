using System.Security.Cryptography;

namespace Crc
{
    /// <summary>
    /// CRC-16 (most significant bit first, no reflection) as a HashAlgorithm; the hash is the two
    /// CRC bytes, low byte first like every other multi-byte value on the wire.
    /// </summary>
    public abstract class Crc16Base : HashAlgorithm
    {
        private readonly ushort _polynomial;
        private readonly ushort _initialValue;
        private readonly ushort _finalXor;
        private ushort _crc;

        protected Crc16Base(ushort polynomial, ushort initialValue, ushort finalXor)
        {
            _polynomial = polynomial;
            _initialValue = initialValue;
            _finalXor = finalXor;
            HashSizeValue = 16;
            Initialize();
        }

        public override void Initialize() => _crc = _initialValue;

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                _crc ^= (ushort)(array[i] << 8);
                for (var bit = 0; bit < 8; bit++)
                    _crc = (_crc & 0x8000) != 0 ? (ushort)(_crc << 1 ^ _polynomial) : (ushort)(_crc << 1);
            }
        }

        protected override byte[] HashFinal()
        {
            var crc = (ushort)(_crc ^ _finalXor);
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
