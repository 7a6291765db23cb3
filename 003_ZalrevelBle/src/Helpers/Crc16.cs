namespace Zalrevel.Ble.Helpers
{
    public static class Crc16
    {
        /// <summary>CRC-16/CCITT over the whole buffer, MSB first, with the given polynomial and start value.</summary>
        public static ushort CrcCcitt(byte[] bytes, int polynomial, int initialValue)
        {
            var crc = (ushort)initialValue;
            foreach (var b in bytes)
            {
                crc ^= (ushort)(b << 8);
                for (var i = 0; i < 8; i++)
                    crc = (ushort)((crc & 0x8000) != 0 ? (crc << 1) ^ polynomial : crc << 1);
            }
            return crc;
        }
    }
}
