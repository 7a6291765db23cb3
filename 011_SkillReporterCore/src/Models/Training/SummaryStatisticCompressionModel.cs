/*
 * Holds a session's compression summary together with the depth and rate limits used to judge it.
 * Three computed flags place the integer mean depth relative to CompressionLimits.
 */
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;

namespace SkillReporter.Core.Models.Training
{
    public class SummaryStatisticCompressionModel
    {
        public Limits CompressionLimits { get; set; }
        public Limits CompressionRateLimits { get; set; }

        public int CompressionGoodReleasePercent { get; set; }

        public int CompressionGoodDepthPercent { get; set; }

        public int CompressionMeanDepth { get; set; }

        public int HandPositionGoodPercent { get; set; }
        public int CompressionRate { get; set; }

        public byte CompressionRateToFastPercent { get; set; }

        public byte CompressionRateToSlowPercent { get; set; }

        public byte CompressionWithCompleteReleasePercent { get; set; }

        public byte AdequateCompressionRatePercentage { get; set; }

        public byte CompressionToDeepPercent { get; set; }

        public byte CompressionToShallowPercent { get; set; }

        public double CompressionDecompressionRatio { get; set; }
        /// <summary>
        /// A lifted nullable comparison: when CompressionLimits is null the comparison gives false,
        /// so the flag is false.
        /// </summary>
        public bool MeanDepthHigherThanUpperLimit => CompressionLimits?.UpperLimit < CompressionMeanDepth;

        /// <summary>
        /// Inclusive at both ends. For example, with limits 50..60, a mean of 50 or 60 gives true
        /// and 61 gives false. Null limits make both comparisons false.
        /// </summary>
        public bool MeanDepthBetweenLowerAndUpperLimits => 
            CompressionLimits?.UpperLimit >= CompressionMeanDepth && CompressionLimits?.LowerLimit <= CompressionMeanDepth;

        /// <summary>
        /// True only when the mean is neither above nor within the limits and still exceeds
        /// MinimumValueForGoodRelease. For example, with lower 50, upper 60, minimum 5 and mean 40
        /// it is true, while mean 3 gives false. Null limits give false.
        /// </summary>
        public bool ShowMeanDepthBar => !MeanDepthHigherThanUpperLimit && !MeanDepthBetweenLowerAndUpperLimits && (CompressionMeanDepth > CompressionLimits?.MinimumValueForGoodRelease);

        public ushort CompressionPercent { get; set; }

        public ushort AverageNumberOfCompressionsPerCycle { get; set; }
    }
}
