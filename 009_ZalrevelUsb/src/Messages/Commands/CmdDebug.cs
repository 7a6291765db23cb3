/*
 * Builds the debug command. Its parameters are the bitwise complement of the message id byte,
 * followed by the DebugCommand supplied to the only constructor, which ToString also appends.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdDebug : CommandMessage
    {
        public CmdDebug(DebugCommand debugCommand) => DebugCommand = debugCommand;

        public override MessageId MessageId => MessageId.CMD_DEBUG;

        public override byte[] Parameters => new Zalrevel.Helpers.ByteArrayBuilder().Append((byte) ~(byte) MessageId).Append(DebugCommand).ToByteArray();

        public DebugCommand DebugCommand { get; }

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.CONFIG, DeviceState.OPER, DeviceState.STANDALONE, DeviceState.ERROR};

        public override string ToString() => $"{base.ToString()} | {DebugCommand}";
    }
}
