/*
 * Declares the CMD_MFG_TEST command, which overrides only MessageId and inherits everything else
 * from CommandMessage.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdMfgTest : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_MFG_TEST;
    }
}
