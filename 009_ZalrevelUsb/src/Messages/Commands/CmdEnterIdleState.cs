/*
 * Describes the command to enter the idle state. Like the config-state command, it sends only the
 * complemented message id byte, and its filter lists IDLE, OPER, CONFIG, STANDALONE and UNKNOWN.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdEnterIdleState : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_ENTER_IDLE_STATE;

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.OPER, DeviceState.CONFIG, DeviceState.STANDALONE, DeviceState.UNKNOWN};

        public override byte[] Parameters => new Zalrevel.Helpers.ByteArrayBuilder().Append((byte) ~(byte) MessageId).ToByteArray();
    }
}
