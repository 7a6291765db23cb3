/*
 * Describes the CPU reset command. Its only parameter is one byte holding the bitwise complement
 * of its own message id byte, so an id byte of 0x0F would give 0xF0.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdCpuReset : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_CPURESET;

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.OPER, DeviceState.SHUTDOWN,DeviceState.CONFIG, DeviceState.ERROR};

        public override byte[] Parameters => new Zalrevel.Helpers.ByteArrayBuilder().Append((byte) ~(byte) MessageId).ToByteArray();
    }
}
