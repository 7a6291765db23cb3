/*
 * Describes the command to enter the config state. Its single parameter byte is the bitwise
 * complement of the message id byte, and its filter includes UNKNOWN.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdEnterConfigState : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_ENTER_CONFIG_STATE;

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.CONFIG, DeviceState.ERROR, DeviceState.UNKNOWN};

        public override byte[] Parameters => new Zalrevel.Helpers.ByteArrayBuilder().Append((byte) ~(byte) MessageId).ToByteArray();
    }
}
