/*
 * Maps byte 0 of the reply onto ManikinStiffness and appends that value's name to the base text.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplManikinStiffnessEv : ReplyMessage {
        public ManikinStiffness ManikinStiffness => Parameters.ToEnum<ManikinStiffness>(0);

        public override string ToString() {
            return $"{base.ToString()} | {ManikinStiffness}";
        }
    }
}
