/*
 * A reply kind that carries nothing beyond what ReplyMessage provides.
 */
namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplWifiReset : ReplyMessage
    {
    }
}
