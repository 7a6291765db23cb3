/*
 * Decodes a remote-control reply: parameter offset 0 becomes a button enum value, byte 1 is
 * returned raw as command data, and ToString appends both after the message id.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
// ReSharper disable InconsistentNaming

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplAedRemoteCtrl : ReplyMessage
    {
        public AedRemoteControlButtons CommandReply => Parameters.ToEnum<AedRemoteControlButtons>(0);
        public byte CommandDataReply => Parameters.ToByte(1);

        public override string ToString()
        {
            return $"{base.ToString()} | {CommandReply} | {CommandDataReply}";
        }
    }
}
