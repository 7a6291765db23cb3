/*
 * Reads byte 0 as the tap-consciousness event count, 0 to 255, and appends it to the base text.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplTapConsciousnessEv : ReplyMessage {
        public byte TapConsciousnessEventCount => Parameters.ToByte(0);

        public override string ToString() {
            return $"{base.ToString()} | {TapConsciousnessEventCount}";
        }
    }
}
