/*
 * Reads byte 0 as the flag for whether inactivity counting is allowed and prints it as Name=value.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplInactivityOverride : ReplyMessage {
        public bool AllowInactivityCounting => Parameters.ToBoolean(0);

        public override string ToString() {
            return $"{base.ToString()} | {nameof(AllowInactivityCounting)}={AllowInactivityCounting}";
        }
    }
}
