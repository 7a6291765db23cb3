/*
 * Reads byte 0 as a flag marking an AED-type user event.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplUserEvent : ReplyMessage {
        public bool IsAedTypeEvent => Parameters.ToBoolean(0);
    }
}
