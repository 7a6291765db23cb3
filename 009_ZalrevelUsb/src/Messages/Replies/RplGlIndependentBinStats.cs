namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// No field of it is read; the type alone identifies the reply.
    /// </summary>
    public sealed class RplGlIndependentBinStats : ReplyMessage
    {
    }
}
