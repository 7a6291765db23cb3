using Crc;

namespace Zalrevel.Usb.Helpers
{
    /// <summary>
    /// By inheriting from Crc16Base, we can take advantage of the other .NET crypto methods such as ComputedHash,
    /// CanReuseTransform, TransormBlock, and TransformFinalBlock, which are all described here:
    /// http://msdn.microsoft.com/en-us/library/system.security.cryptography.hashalgorithm.aspx
    /// </summary>
    internal class Crc16 : Crc16Base
    {
        /// <summary>
        /// Polynomial 0x1021, initial value 0xFFFF, no final XOR. The device has to use the same
        /// three values, or every frame fails its check.
        /// </summary>
        public Crc16() : base(0x1021, 0xFFFF, 0x00)
        {

        }
    }
}
