/*
 * Reads a manufacturing test status enum from byte 0 and a 32-bit data value from bytes 1 to 4.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplMfgTest : ReplyMessage {
        public MfgTestStatusParameter MfgTestStatusParameter => Parameters.ToEnum<MfgTestStatusParameter>(0);
        public uint Data => Parameters.ToUInt32(1);
    }
}
