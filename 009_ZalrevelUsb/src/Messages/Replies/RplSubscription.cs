/*
 * Reads a read-or-modify command type at byte 0 and a 16-bit wave-type value at bytes 1–2, cast
 * straight to WaveTypeFlags, so every bit combination passes through unchanged.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplSubscription : ReplyMessage {
        public CommandTypeReadOrModify CommandType => Parameters.ToEnum<CommandTypeReadOrModify>(0);
        public WaveTypeFlags WaveTypeFlags => (WaveTypeFlags)Parameters.ToUInt16(1);

        public override string ToString() {
            return $"{base.ToString()} | {CommandType} | {WaveTypeFlags}";
        }
    }
}
