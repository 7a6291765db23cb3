/*
 * Describes the client alive ping, a command with no Parameters override whose filter lists all
 * eight states that appear across these commands, UNKNOWN included.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdClientAlivePing : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_CLIENT_ALIVE_PING;

        public override DeviceState[] ManikinStatesFilter => new[] { DeviceState.INIT,DeviceState.IDLE, DeviceState.OPER, DeviceState.CONFIG, DeviceState.ERROR,DeviceState.SHUTDOWN, DeviceState.STANDALONE,DeviceState.UNKNOWN };
    }
}
