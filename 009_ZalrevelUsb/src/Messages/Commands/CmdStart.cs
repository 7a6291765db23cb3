/*
 * Builds the CMD_START command, which overrides only MessageId and a filter that also accepts
 * UNKNOWN.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdStart : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_START;

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
            DeviceState.UNKNOWN,
        };
    }
}
