/*
 * Decodes a rejection reply into a cause, the device state, a length byte and the rejected bytes
 * from offset 3 onward. RejectedMessage can be set only within the assembly; once it is set,
 * ToString prints it instead of the raw bytes.
 */
using System.Linq;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
// ReSharper disable InconsistentNaming

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplCommandRejected : ReplyMessage
    {
        public CommandRejectedCause CommandRejectedCause => Parameters.ToEnum<CommandRejectedCause>(0);
        public DeviceState CurrentManikinState => Parameters.ToEnum<DeviceState>(1);
        public byte LengthOfRejectedMessage => Parameters.ToByte(2);
        public byte[] RejectedMessageContent => Parameters.Skip(3).ToArray();

        /// <summary>
        /// For data-link errors the whole COBS-encoded frame is compared as text; otherwise only
        /// the first content byte is compared, so any two messages sharing a first byte both match.
        /// </summary>
        public bool MatchesMessage(Message message)
        {
            return CommandRejectedCause == CommandRejectedCause.DataLinkLayerErrorDetected ? message.CobsEncoded.ToDebugString() == RejectedMessageContent.ToDebugString() : message.MessageContent.FirstOrDefault() == RejectedMessageContent.FirstOrDefault();
        }

        public Message RejectedMessage { get; internal set; }

        public override string ToString()
        {
            return RejectedMessage != null
                ? $"{base.ToString()} | Reason : {CommandRejectedCause} | {CurrentManikinState} | {RejectedMessage}"
                : $"{base.ToString()} | Reason : {CommandRejectedCause} | {CurrentManikinState} | {LengthOfRejectedMessage} bytes | " + RejectedMessageContent.ToDebugString();
        }
    }
}
