/*
 * Reads byte 0 as the hand-position scoring flag and appends its value to the base text.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplScoringHasHandPosition : ReplyMessage {
        public bool HasHandPosition => Parameters.ToBoolean(0);

        public override string ToString() {
            return $"{base.ToString()} | {HasHandPosition}";
        }
    }
}
