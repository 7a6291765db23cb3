/*
 * Describes the command that enables service upgrade. Its filter lists only CONFIG, and its one
 * parameter byte is the bitwise complement of the message id byte.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdEnableServiceUpgrade : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_ENABLE_SERVICE_UPGRADE;

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.CONFIG};

        public override byte[] Parameters => new Zalrevel.Helpers.ByteArrayBuilder().Append((byte) ~(byte) MessageId).ToByteArray();
    }
}
