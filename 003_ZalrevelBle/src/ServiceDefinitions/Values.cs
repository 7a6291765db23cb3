// Values carried by the characteristics. Each class is laid out on the air as its public
// properties in declaration order (see CharacteristicAccess.ValueCodec), so the order matters.

namespace Zalrevel.Ble.ServiceDefinitions.Compression
{
    /// <summary>
    /// Sent as its properties in declaration order, TimeStamp first; swapping or retyping a
    /// property moves every later field on the air.
    /// </summary>
    public class CompressionWave
    {
        public uint TimeStamp { get; set; }
        /// <summary>Depth in mm.</summary>
        public byte Value { get; set; }
    }

    /// <summary>
    /// The ushort times hold up to 65535 and the byte depths and rate up to 255; a larger reading
    /// cannot be carried without changing the layout.
    /// </summary>
    public class CompressionCompleteEvent
    {
        public uint StartTime { get; set; }
        public ushort TimeToPeak { get; set; }
        public ushort TimeToStop { get; set; }
        public byte MaxCompressionDepth { get; set; }
        public byte ReleaseDepth { get; set; }
        public byte CompressionRate { get; set; }
        public HandPosition HandPosition { get; set; }
        /// <summary>
        /// The last field, so anything added after it extends the value rather than shifting the
        /// fields before it.
        /// </summary>
        public bool IncompleteRelease { get; set; }
    }
}

namespace Zalrevel.Ble.ServiceDefinitions.Ventilation
{
    /// <summary>
    /// Unlike the compression wave, Value is a signed int, so the type admits negative volumes and
    /// ones above 255 ml.
    /// </summary>
    public class VentilationWave
    {
        public uint TimeStamp { get; set; }
        /// <summary>Volume in ml.</summary>
        public int Value { get; set; }
    }

    public class VentilationCompleteEvent
    {
        public uint StartTime { get; set; }
        /// <summary>
        /// InflationTime and PeakVolume are signed ints, wider than the ushort times of the
        /// compression event.
        /// </summary>
        public int InflationTime { get; set; }
        public int PeakVolume { get; set; }
        public byte VentilationRate { get; set; }
    }
}

namespace Zalrevel.Ble.ServiceDefinitions.Feedback
{
    /// <summary>
    /// The class shares its name with its namespace, so outside code may need to write
    /// Feedback.Feedback, or use an alias, to reach the class rather than the namespace.
    /// </summary>
    public class Feedback
    {
        public FeedbackType FeedbackType { get; set; }
        public byte FeedbackLevel { get; set; }
    }
}

namespace Zalrevel.Ble.ServiceDefinitions.AedLink
{
    /// <summary>
    /// A cast from byte also accepts values not listed here, so code switching on the rhythm needs
    /// a default branch.
    /// </summary>
    public enum AedEcgRhythm : byte { Unknown = 0, Sinus = 1, VentricularFibrillation = 2, VentricularTachycardia = 3, Asystole = 4 }
}

namespace Zalrevel.Ble.ServiceDefinitions.Guideline
{
    /// <summary>
    /// Shared by PreVentilationGuideline and both Bls settings classes, so a new value reaches all
    /// three.
    /// </summary>
    public enum PreVentilationsUsageCommand : byte { Off = 0, On = 1, Required = 2, AHA_Initial_30_2 = 3 }

    /// <summary>
    /// The counts go out as single rescuer, two rescuers, compressions only; the ventilation count
    /// class keeps the same order.
    /// </summary>
    public class CompressionCountGuideline
    {
        public byte NumberOfCompressionsPerCycleForSingleRescuerCpr { get; set; }
        public byte NumberOfCompressionsPerCycleForTwoRescuerCpr { get; set; }
        public byte MinimumNumberOfCompressionsPerCycleForCompressionsOnly { get; set; }
    }

    /// <summary>
    /// Lower before Upper is part of the layout, here and in every Lower/Upper pair below.
    /// </summary>
    public class CompressionDepthGuideline
    {
        public byte LowerLimit { get; set; }
        public byte UpperLimit { get; set; }
        public bool DisableScorePenaltyOnToDeep { get; set; }
    }

    public class CompressionDetectionGuideline
    {
        public byte MinimumDepthForCompressionDetection { get; set; }
        public byte MinimumForceForCompressionDetection { get; set; }
    }

    public class CompressionRateGuideline
    {
        public byte LowerLimit { get; set; }
        public byte UpperLimit { get; set; }
    }

    public class CompressionReleaseGuideline
    {
        public byte AcceptableReleaseDepth { get; set; }
        public byte AcceptableReleaseForce { get; set; }
    }

    /// <summary>
    /// Four timeouts in seconds, up to 255 each, then three flow-time percentages in the rescuer
    /// order of the count guidelines.
    /// </summary>
    public class CompressionInactivityGuideline
    {
        public byte WarningFeedbackTimeoutInSeconds { get; set; }
        public byte MinorAlertFeedbackTimeoutInSeconds { get; set; }
        public byte ModerateAlertFeedbackTimeoutInSeconds { get; set; }
        public byte HighAlertFeedbackTimeoutInSeconds { get; set; }
        public byte MinimumAcceptedFlowTimePercentageForSingleRescuerCpr { get; set; }
        public byte MinimumAcceptedFlowTimePercentageForTwoRescuerCpr { get; set; }
        public byte MinimumAcceptedFlowTimePercentageForCompressionsOnly { get; set; }
    }

    public class VentilationRateGuideline
    {
        public byte LowerLimit { get; set; }
        public byte UpperLimit { get; set; }
    }

    public class VentilationInflationTimeGuideline
    {
        /// <summary>ms</summary>
        public ushort LowerLimit { get; set; }
        public ushort UpperLimit { get; set; }
    }

    /// <summary>
    /// Unlike the other limit classes the pair is Min then Max, in ml, each a ushort up to 65535.
    /// </summary>
    public class VentilationVolumeGuideline
    {
        public ushort MinVentilationVolumeInMl { get; set; }
        public ushort MaxVentilationVolumeInMl { get; set; }
    }

    public class VentilationCountGuideline
    {
        public byte NumberOfVentilationsPerCycleForSingleRescuerCpr { get; set; }
        public byte NumberOfVentilationsPerCycleForTwoRescuerCpr { get; set; }
        public byte MinimumNumberOfVentilationsForVentilationsOnly { get; set; }
    }

    /// <summary>
    /// The usage command comes first, then the minimum and maximum counts.
    /// </summary>
    public class PreVentilationGuideline
    {
        public PreVentilationsUsageCommand PreVentilationUsage { get; set; }
        public byte MinimumNumber { get; set; }
        public byte MaximumNumber { get; set; }
    }

    /// <summary>A guideline the device keeps: its description, then its limits as the guideline characteristics hold them.</summary>
    public class StoredGuideline
    {
        public GuidelinesDescription Description { get; set; }
        /// <summary>
        /// Detection, release, inflation-time and pre-ventilation limits are not part of a stored
        /// guideline.
        /// </summary>
        public CompressionCountGuideline CompressionCount { get; set; }
        public CompressionDepthGuideline CompressionDepth { get; set; }
        public CompressionRateGuideline CompressionRate { get; set; }
        public CompressionInactivityGuideline CompressionInactivity { get; set; }
        public VentilationRateGuideline VentilationRate { get; set; }
        public VentilationVolumeGuideline VentilationVolume { get; set; }
        public VentilationCountGuideline VentilationCount { get; set; }
    }

    /// <summary>
    /// The modified date is held as separate year, month and day fields; nothing here checks that
    /// they form a valid date.
    /// </summary>
    public class GuidelinesDescription
    {
        public GuidelinesOrganisation Organization { get; set; }
        public ushort Year { get; set; }
        public byte Number { get; set; }
        public byte GeographicRegion { get; set; }
        public byte PatientAgeType { get; set; }
        public bool IsUserDefined { get; set; }
        public ushort ModifiedYear { get; set; }
        public byte ModifiedMonth { get; set; }
        public byte ModifiedDay { get; set; }
    }

    public class BlsDefaultSettings
    {
        public bool IsHandPositionScoringEnabledByDefault { get; set; }
        /// <summary>
        /// Only the defaults carry this flag; the client override class has no counterpart to it.
        /// </summary>
        public bool IsHandPositionScoringWritable { get; set; }
        public bool IsInflationTimeScoringEnabledByDefault { get; set; }
        public bool IsVentilationVolumeShallowScoringEnabledByDefault { get; set; }
        public PreVentilationsUsageCommand PreVentilationsUsageByDefault { get; set; }
    }

    /// <summary>
    /// Mirrors the defaults in the same order, minus the writable flag.
    /// </summary>
    public class BlsClientOverrideSettings
    {
        public bool IsHandPositionScoringEnabled { get; set; }
        public bool IsInflationTimeScoringEnabled { get; set; }
        public bool IsVentilationVolumeShallowScoringEnabled { get; set; }
        public PreVentilationsUsageCommand PreVentilationsUsage { get; set; }
    }
}

namespace Zalrevel.Ble.ServiceDefinitions.Session
{
    public enum SessionControlCommand : byte { Idle = 0, Start = 1, Stop = 2, Abort = 3, AutoStart = 4, ForceStart = 5 }

    public enum MovingAverageScoringModeCommand : byte { Moving_Average_Off = 0, Moving_Average_On = 1 }

    /// <summary>
    /// Control goes first, then the two series lengths, up to 255 each.
    /// </summary>
    public class SessionControl
    {
        public SessionControlCommand Control { get; set; }
        public byte NumberOfCompressionsInASeries { get; set; }
        public byte NumberOfVentilationsInASeries { get; set; }
    }

    /// <summary>
    /// Nineteen one-byte fields; inserting one in the middle shifts every field after it.
    /// </summary>
    public class Scoring
    {
        public byte TotalScore { get; set; }
        public byte CompressionScore { get; set; }
        public byte VentilationScore { get; set; }
        public byte FlowFractionScoreReduction { get; set; }
        public byte CompDepthScoreReduction { get; set; }
        public byte CompDeepDepthScoreReduction { get; set; }
        public byte CompDepthStrokeLengthScoreReduction { get; set; }
        public byte CompRateLowScoreReduction { get; set; }
        public byte CompRateHighScoreReduction { get; set; }
        public byte CompReleaseReductionScore { get; set; }
        public byte CompHandPosScoreReduction { get; set; }
        public byte CompCyclesScoreReduction { get; set; }
        public byte VentShallowScoreReduction { get; set; }
        public byte VentExcessiveScoreReduction { get; set; }
        public byte VentRateLowScoreReduction { get; set; }
        public byte VentRateHighScoreReduction { get; set; }
        public byte VentCyclesScoreReduction { get; set; }
        public byte PreVentsTooFewScoreReduction { get; set; }
        public byte PreVentsTooManyScoreReduction { get; set; }
    }

    /// <summary>
    /// Inflation-time and ventilations-per-minute reductions travel in this value, not in Scoring.
    /// </summary>
    public class AdditionalScoring
    {
        public byte InflationTimeFastScoreReduction { get; set; }
        public byte InflationTimeSlowScoreReduction { get; set; }
        public byte VentsPerMinuteFastScoreReduction { get; set; }
        public byte VentsPerMinuteSlowScoreReduction { get; set; }
    }

    /// <summary>
    /// All three are long, unlike the uint timestamps of the wave and event values.
    /// </summary>
    public class EpisodeDuration
    {
        public long StartTimeStamp { get; set; }
        public long StopTimeStamp { get; set; }
        public long LengthOfEpisode { get; set; }
    }

    public class GeneralCompressionStatistics
    {
        public ushort TotalNumberOfCompressions { get; set; }
        public ushort TotalNumberOfCompressionCycles { get; set; }
        public ushort AverageNumberOfCompressionsPerCycle { get; set; }
        public ushort MaxNumberOfCompressionsPerCycle { get; set; }
        public ushort MinNumberOfCompressionsPerCycle { get; set; }
        public ushort NumberOfCompressionsWithNoErrors { get; set; }
        public ushort HandsOnTime { get; set; }
        /// <summary>
        /// A ushort, while the percentage fields of the other statistics are bytes.
        /// </summary>
        public ushort PercentHandsOnTime { get; set; }
        public ushort NumberOfCompressionInactivityPeriods { get; set; }
    }

    public class CompressionDepthStatistics
    {
        public byte AverageCompressionDepth { get; set; }
        /// <summary>
        /// The float sits between byte fields, so the percentages that follow start where it ends.
        /// </summary>
        public float StdDevCompressionDepth { get; set; }
        public byte PctAdequateDepth { get; set; }
        public byte PctTooDeepDepth { get; set; }
        public byte PctTooShallowDepth { get; set; }
        public byte PctCompWithCompleteRelease { get; set; }
    }

    public class CompressionRateStatistics
    {
        public byte AverageCompressionRate { get; set; }
        public float StdDevCompressionRate { get; set; }
        public byte PctAdequateRate { get; set; }
        public byte PctCompressionsTooFast { get; set; }
        public byte PctCompressionsTooSlow { get; set; }
    }

    public class GeneralVentilationStatistics
    {
        public ushort NumberOfVentilations { get; set; }
        public ushort TotalNumberOfVentilationCycles { get; set; }
        public ushort AverageNumberOfVentilationsPerCycle { get; set; }
        public ushort MaxNumberOfVentilationsPerCycle { get; set; }
        public ushort MinNumberOfVentilationsPerCycle { get; set; }
        public ushort AvgInflationTime { get; set; }
    }

    public class VentilationVolumeStatistics
    {
        public ushort AvgVentilationVolume { get; set; }
        public float StdDevVentilationVolume { get; set; }
        public byte PctVentilationAdequateVolume { get; set; }
        public byte PctVentilationExcessiveVolume { get; set; }
        public byte PctVentilationShallowVolume { get; set; }
    }

    public class VentilationRateStatistics
    {
        public byte AvgVentilationRate { get; set; }
        public float StdDevVentilationRate { get; set; }
        public byte PctVentilationAdequateRate { get; set; }
        public byte PctVentilationTooFast { get; set; }
        public byte PctVentilationTooSlow { get; set; }
    }
}

namespace Zalrevel.Ble.ServiceDefinitions.DeviceLifeTimeData
{
    /// <summary>
    /// Lifetime counters are uint, up to 4294967295.
    /// </summary>
    public class CprStatistics
    {
        public uint CompressionsCounter { get; set; }
        public uint VentilationsCounter { get; set; }
    }

    public class DisposableBatteryStatistics
    {
        public ushort BatteryChangeCounter { get; set; }
        public ushort CriticalBatteryLevelCounter { get; set; }
    }

    public class RunTimeStatistics
    {
        public uint PowerOnCounter { get; set; }
        public uint RuntimeAdapterMinutes { get; set; }
        public uint RuntimeBatteriesMinutes { get; set; }
    }

    public class SkillGuideStatistics
    {
        public uint ButtonPressCounter { get; set; }
        public uint RuntimeMinutes { get; set; }
    }
}
