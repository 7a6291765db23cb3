using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// The guideline-dependent scores of the last session, one byte each, in this order.
    /// </summary>
    public sealed class RplCprScores : ReplyMessage
    {
        /// <summary>
        /// Byte indexes 0 to 24, so reading every property needs 25 parameter bytes.
        /// </summary>
        public byte CompReleaseScoreReduction => Parameters.ToByte(0);

        public byte CompShallowDepthScoreReduction => Parameters.ToByte(1);

        public byte CompRateLowScoreReduction => Parameters.ToByte(2);

        public byte CompRateHighScoreReduction => Parameters.ToByte(3);

        public byte CompHandPositionScoreReduction => Parameters.ToByte(4);

        /// <summary>
        /// Overall scores sit among the reductions at 5, 11 and 17, so the layout is not grouped by
        /// kind.
        /// </summary>
        public byte CompOverallScore => Parameters.ToByte(5);

        public byte VentShallowScoreReduction => Parameters.ToByte(6);

        public byte VentExcessiveScoreReduction => Parameters.ToByte(7);

        public byte VentRateLowScoreReduction => Parameters.ToByte(8);

        public byte VentRateHighScoreReduction => Parameters.ToByte(9);

        public byte VentsPerSetScoreReduction => Parameters.ToByte(10);

        public byte VentOverallScore => Parameters.ToByte(11);

        public byte FlowTimePerformance => Parameters.ToByte(12);

        public byte CompDepthStrokeLengthScoreReduction => Parameters.ToByte(13);

        public byte CompDeepDepthScoreReduction => Parameters.ToByte(14);

        public byte CompSetScoreReduction => Parameters.ToByte(15);

        public byte FlowTimeScoreReduction => Parameters.ToByte(16);

        public byte CprScore => Parameters.ToByte(17);

        /// <summary>
        /// The one flag in the list, still a single byte at index 18.
        /// </summary>
        public bool IsScoringModeAed => Parameters.ToBoolean(18);

        public byte PreVentsTooFewScoreReduction => Parameters.ToByte(19);

        public byte PreVentsTooManyScoreReduction => Parameters.ToByte(20);

        public byte InflationTimeFastScoreReduction => Parameters.ToByte(21);

        public byte InflationTimeSlowScoreReduction => Parameters.ToByte(22);

        public byte VentsPerMinuteLowScoreReduction => Parameters.ToByte(23);

        public byte VentsPerMinuteHighScoreReduction => Parameters.ToByte(24);
    }
}
