/*
 * Reads a device state transition from bytes 0 and 1 and prints it as "previous => new" after the
 * base text.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplStateChanged : ReplyMessage {
        public DeviceState PrevState => Parameters.ToEnum<DeviceState>(0);
        public DeviceState NewState => Parameters.ToEnum<DeviceState>(1);

        public override string ToString() {
            return $"{base.ToString()} | {PrevState} => {NewState}";
        }
    }
}
