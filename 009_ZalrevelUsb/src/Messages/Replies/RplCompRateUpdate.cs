using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// Holds the moving average compression rate, one byte.
    /// </summary>
    public sealed class RplCompRateUpdate : ReplyMessage
    {
        public byte MovingAverageCompressionRate => Parameters.ToByte(0);

        public override string ToString() => $"{base.ToString()} | {MovingAverageCompressionRate}cpm";
    }
}
