/*
 * Exposes an ADC reply's payload: parameter byte 0 is the identifier, and the bytes from offset 1
 * are read as a signed 16-bit value.
 */
using Zalrevel.Helpers;
// ReSharper disable InconsistentNaming

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplAdc : ReplyMessage
    {
        public byte AdcIdentifier => Parameters.ToByte(0);
        public short AdValue => Parameters.ToInt16(1);

        public override string ToString()
        {
            return $"{base.ToString()} | {AdcIdentifier} | {AdValue}";
        }
    }
}
