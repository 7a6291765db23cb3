/*
 * A command type that overrides only MessageId, returning MessageId.UNKNOWN; everything else comes
 * from CommandMessage.
 */
using Zalrevel.Usb.Abstraction;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class UnknownCommand : CommandMessage
    {
        public override MessageId MessageId => MessageId.UNKNOWN;
    }
}
