/*
 * A reply kind that adds no members to ReplyMessage.
 */
namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplVentStartEv : ReplyMessage
    {

    }
}
