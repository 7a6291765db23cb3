using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// Seconds without compressions, signed 16 bits; -1 means none is running.
    /// </summary>
    public sealed class RplCompInactivityTime : ReplyMessage
    {
        public short CompressionInactivityTimeSeconds => Parameters.ToInt16(0);

        public override string ToString() => $"{base.ToString()} | {CompressionInactivityTimeSeconds}s";
    }
}
