/*
 * A reply type that adds no members; all its behaviour comes from ReplyMessage.
 */
namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class UnknownReply : ReplyMessage
    {
    }
}
