/*
 * Splits the reply into a byte at offset 0, a 16-bit error code at bytes 1–2 and a
 * PostExecutionInfo at byte 3.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplPostResult : ReplyMessage {
        public byte InvertedMessageId => Parameters.ToByte(0);
        public ushort ErrorCode => Parameters.ToUInt16(1);
        public PostExecutionInfo PostExecutionInfo => Parameters.ToEnum<PostExecutionInfo>(3);
    }
}
