/*
 * Builds the CMD_REQ_SERNUM request without overriding Parameters or ToString. Its filter also
 * allows CONFIG and ERROR beyond the IDLE, OPER and STANDALONE states.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdReqSerialNumber : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_REQ_SERNUM;

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
            DeviceState.CONFIG,
            DeviceState.ERROR,
        };

        public CmdReqSerialNumber()
        {
        }
    }
}
