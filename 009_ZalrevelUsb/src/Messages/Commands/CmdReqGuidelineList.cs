/*
 * Builds the CMD_REQ_GUIDELINE_LIST request, which overrides neither Parameters nor ToString and
 * is limited to the IDLE, OPER and STANDALONE states.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdReqGuidelineList : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_REQ_GUIDELINE_LIST;

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        public CmdReqGuidelineList()
        {
        }
    }
}
