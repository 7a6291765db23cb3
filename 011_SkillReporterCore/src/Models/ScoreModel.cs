/*
 * A mutable record of one score result that implements IScore. It holds a total, a compression
 * score and a ventilation score, each next to the integer reductions grouped under it. Every
 * member is a plain auto-property with no validation or derived value, so how the totals relate to
 * the reductions depends only on the code that fills the object.
 */
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;

namespace SkillReporter.Core.Models
{
    public class ScoreModel : IScore
    {
        /// <summary>
        /// A long with no unit fixed here; the setter accepts any value, including zero or negative
        /// numbers.
        /// </summary>
        public long TimeStamp { get; set; }

        public int TotalScore { get; set; }
        public int CompressionScore { get; set; }
        public int FlowFractionScoreReduction { get; set; }
        public int CompressionReleaseScoreReduction { get; set; }

        public int CompressionDepthScoreReduction { get; set; }

        public int CompressionDeepDepthScoreReduction { get; set; }

        public int CompressionDepthStrokeReleaseScoreReduction { get; set; }

        public int CompressionRateLowScoreReduction { get; set; }
        public int CompressionRateHighScoreReduction { get; set; }
        public int CompressionHandPositionScoreReduction { get; set; }
        public int CompressionCyclesScoreReduction { get; set; }

        /// <summary>
        /// From here down are the ventilation score and its reductions, including the pre-vent,
        /// inflation-time and vents-per-minute reductions that follow.
        /// </summary>
        public int VentilationScore { get; set; }
        public int VentilationShallowScoreReduction { get; set; }
        public int VentilationExcessiveScoreReduction { get; set; }
        public int VentilationRateLowScoreReduction { get; set; }
        public int VentilationRateHighScoreReduction { get; set; }
        public int VentilationCyclesScoreReduction { get; set; }
        public int VentilationTooFewPreVentsScoreReduction { get; set; }
        public int VentilationTooManyPreVentsScoreReduction { get; set; }
        public int SlowInflationTimeScoreReduction { get; set; }
        public int FastInflationTimeScoreReduction { get; set; }
        public int VentsPerMinuteSlowScoreReduction { get; set; }
        public int VentsPerMinuteFastScoreReduction { get; set; }
    }
}
