/*
 * Maps byte 0 of the reply onto InstructorMode and appends that mode's name to the base text.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplInstructorMode:ReplyMessage {
        public InstructorMode InstructorMode => Parameters.ToEnum<InstructorMode>(0);
         
        public override string ToString() {
            return $"{base.ToString()} | {InstructorMode}";
        }
    }
}
