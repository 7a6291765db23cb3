using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// The guideline-dependent performances of the last session, 16 bits each, in this order.
    /// </summary>
    public sealed class RplGlDependentStats : ReplyMessage
    {
        /// <summary>
        /// Offsets step by two, one short each; 15 values span bytes 0 to 29.
        /// </summary>
        public short DepthAdequatePerformance => Parameters.ToInt16(0);

        public short CorrectReleasePerformance => Parameters.ToInt16(2);

        public short CompRateOkPerformance => Parameters.ToInt16(4);

        public short CompRateLowPerformance => Parameters.ToInt16(6);

        public short VolumeAdequatePerformance => Parameters.ToInt16(8);

        public short VolumeInsufficientPerformance => Parameters.ToInt16(10);

        public short VentRateOkOngoingCompsPerformance => Parameters.ToInt16(12);

        public short VentRateHighOngoingCompsPerformance => Parameters.ToInt16(14);

        public short VentRateOkVentsOnlyPerformance => Parameters.ToInt16(16);

        public short VentRateHighVentsOnlyPerformance => Parameters.ToInt16(18);

        public short VentCorrectInflationTimePerformance => Parameters.ToInt16(20);

        public short VentTooFastInflationTimePerformance => Parameters.ToInt16(22);

        public short StrokeLengthAdequatePerformance => Parameters.ToInt16(24);

        public short DepthShallowPercentage => Parameters.ToInt16(26);

        /// <summary>
        /// The last value reads bytes 28 and 29.
        /// </summary>
        public short DepthDeepPercentage => Parameters.ToInt16(28);
    }
}
