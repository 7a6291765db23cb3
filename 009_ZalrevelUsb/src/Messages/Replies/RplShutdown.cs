/*
 * Adds no fields; it only gives this reply its own type.
 */
namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplShutdown : ReplyMessage
    {
    }
}
