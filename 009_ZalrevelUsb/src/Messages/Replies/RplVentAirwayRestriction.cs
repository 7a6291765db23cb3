/*
 * Reads the left and right airway restriction from bytes 0 and 1 and prints each with a percent
 * sign after the base text.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplVentAirwayRestriction : ReplyMessage {
        public byte LeftRestriction => Parameters.ToByte(0);
        public byte RightRestriction => Parameters.ToByte(1);

        public override string ToString() {
            return $"{base.ToString()} | Left Restriction: {LeftRestriction}% | Right Restriction: {RightRestriction}%";
        }
    }
}
