/*
 * Pairs each feedback hint with a score-reduction name, stored as DescriptionAttribute text and
 * readable through reflection. The numeric values are explicit and have gaps, so an integer cast
 * to this type can hold a value that names no member.
 */
using System.ComponentModel;

namespace SkillReporter.Core.Models.Enums
{
    public enum SKNGHintType
    {
        /// <summary>
        /// Good carries TotalScore rather than the name of a reduction.
        /// </summary>
        [Description("TotalScore")]
        Good = 0,

        [Description("CompressionReleaseScoreReduction")]
        IncompleteRelease = 1,

        [Description("CompressionDepthScoreReduction")]
        CompressDeeper = 2,

        [Description("CompressionDeepDepthScoreReduction")]
        CompressionTooDeep = 3,

        [Description("FlowFractionScoreReduction")]
        FlowFraction = 4,

        [Description("CompressionHandPositionScoreReduction")]
        WrongHandPosition = 5,

        /// <summary>
        /// Combined hint whose Description joins two reduction names with " &amp;&amp; ", so it is
        /// not a single name.
        /// </summary>
        [Description("CompressionRateLowScoreReduction && CompressionRateHighScoreReduction")]
        CompressionLowAndHighRate = 6,

        [Description("CompressionRateLowScoreReduction")]
        LowCompressionRate = 7,

        [Description("CompressionRateHighScoreReduction")]
        CompressionRateHigh = 8,

        [Description("VentilationExcessiveScoreReduction")]
        VentilationVolumeTooMuch = 9,

        [Description("VentilationShallowScoreReduction")]
        VentilationVolumeTooLittle = 10,

        /// <summary>
        /// Value 11 is unused, so this combined hint is 12 and the following members shift up.
        /// </summary>
        [Description("VentilationRateLowScoreReduction && VentilationRateHighScoreReduction")]
        VentilationLowAndRateHigh = 12,

        [Description("VentilationRateHighScoreReduction")]
        VentilationRateHigh = 13,

        [Description("VentilationRateLowScoreReduction")]
        VentilationRateLow = 14,

        [Description("PreVentsTooFewScoreReduction")]
        PreVentsTooFewScoreReduction = 15,

        [Description("PreVentsTooManyScoreReduction")]
        PreVentsTooManyScoreReduction = 16,

        [Description("CompressionCyclesScoreReduction")]
        CompressionCycles = 17,

        /// <summary>
        /// Values 18 and 20 are unused, so VentilationCycles is 19 and SlowInflationTime is 21.
        /// </summary>
        [Description("VentilationCyclesScoreReduction")]
        VentilationCycles = 19,

        [Description("SlowInflationTimeScoreReduction")]
        SlowInflationTime = 21,

        [Description("FastInflationTimeScoreReduction")]
        FastInflationTime = 22,

        /// <summary>
        /// UnKnown is the highest value, 23, while default(SKNGHintType) is Good at 0.
        /// </summary>
        [Description("Unknown")]
        UnKnown = 23
    }
}
