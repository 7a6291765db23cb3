/*
 * Turns the whole parameter payload into one ASCII string and appends it to the base text.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplSerialNumber : ReplyMessage {
        public string SerialNumber => Parameters.ToAsciiString();

        public override string ToString() {
            return base.ToString() + " | " + SerialNumber;
        }
    }
}
