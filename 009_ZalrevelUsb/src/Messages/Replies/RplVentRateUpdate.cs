/*
 * Exposes parameter byte 0 as a moving average ventilation rate, which ToString prints with a vps
 * suffix.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplVentRateUpdate : ReplyMessage
    {
        public byte MovingAverageVentilationRate => Parameters.ToByte(0);

        public override string ToString()
        {
            return $"{base.ToString()} | {MovingAverageVentilationRate}vps";
        }
    }
}
