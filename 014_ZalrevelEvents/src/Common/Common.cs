using Zalrevel.Events.Enums;
using Zalrevel.Events.Models.Enums;

namespace Zalrevel.Events.Models.Common
{
    /// <summary>
    /// Carries only the application's locale; the device's own locale is on Device.
    /// </summary>
    public class Application
    {
        public string Locale { get; set; }
    }

    /// <summary>
    /// Text fields are free-form strings. ScreenSize is null until set, and Type holds its enum's
    /// default value when not assigned.
    /// </summary>
    public class Device
    {
        public string Model { get; set; }
        public string Locale { get; set; }
        public string Manufacturer { get; set; }
        public string Os { get; set; }
        public string OsVersion { get; set; }
        public ScreenSize ScreenSize { get; set; }
        public DeviceType Type { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// Plain ints with no unit stated; both read 0 when unset.
    /// </summary>
    public class ScreenSize
    {
        public int Height { get; set; }
        public int Width { get; set; }
    }

    /// <summary>
    /// TimeToConnectMs is milliseconds and reads 0 when unset, since it is not nullable; every
    /// other field is a string.
    /// </summary>
    public class Manikin
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string SerialNumber { get; set; }
        public string Uid { get; set; }
        public string MainApplicationVersion { get; set; }
        public string ConnectionType { get; set; }
        public int TimeToConnectMs { get; set; }
        public string HostAddress { get; set; }
    }

    /// <summary>
    /// String identifiers that tie an event to organisation, user, scenario, manikin and session;
    /// each is null when not set.
    /// </summary>
    public class Context
    {
        public string ZalrevelConnectOrganisationId { get; set; }
        public string ZalrevelConnectUserId { get; set; }
        public string TrainingScenarioId { get; set; }
        public string ManikinConnectId { get; set; }
        public string TrainingSessionId { get; set; }
    }

    /// <summary>
    /// Units differ by field: ExpectedDurationS is seconds, while DurationMs and SessionTimestampMs
    /// are milliseconds. Nullable fields may be absent; NumberOfParticipants reads 0 when unset.
    /// </summary>
    public class TrainingSession
    {
        public CprProtocol CprProtocol { get; set; }
        public int? ExpectedDurationS { get; set; }
        public long? SessionTimestampMs { get; set; }
        public int? DurationMs { get; set; }
        public int NumberOfParticipants { get; set; }
        public string Type { get; set; }
    }

    public class UserInteractionTransitionData
    {
        public InteractionType InteractionType { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The counters are nullable so an unreported value differs from zero. SkillguideRuntimeS and
    /// UptimeS are seconds and read 0 when unset.
    /// </summary>
    public class ManikinLifetimeMetrics
    {
        public int? BatteryChangeCounter { get; set; }
        public int? CompressionCounter { get; set; }
        public int? VentilationCounter { get; set; }
        public int? PowerButtonPressCounter { get; set; }
        public int? PowerOnCounter { get; set; }
        public int? SkillguideButtonPressCounter { get; set; }
        public int SkillguideRuntimeS { get; set; }
        public int UptimeS { get; set; }
    }

    /// <summary>
    /// Percentages are doubles and null when not scored; IsSessionPassed reads false unless set.
    /// </summary>
    public class CprScore
    {
        public double? TotalScorePercentage { get; set; }
        public double? CompressionScorePercentage { get; set; }
        public double? VentilationScorePercentage { get; set; }
        public double? FlowFractionPercentage { get; set; }
        public string HintForImprovement { get; set; }
        public bool IsSessionPassed { get; set; }
    }

    public class CprTrainingStatistics
    {
        public CprTrainingStatisticsCompressions Compressions { get; set; }
        public CprTrainingStatisticsVentilations Ventilations { get; set; }
    }

    /// <summary>
    /// AverageDepthMm is millimetres. Pauses mix units: LongestPauseInSeconds is seconds,
    /// AveragePauseTimeMs is milliseconds.
    /// </summary>
    public class CprTrainingStatisticsCompressions
    {
        public int? CompressionCount { get; set; }
        public double? AverageDepthMm { get; set; }
        public double? AverageCompressionRate { get; set; }
        public double? AverageCompressionsPerCycleCount { get; set; }
        public double? AdequateDepthPercentage { get; set; }
        public double? TooDeepDepthPercentage { get; set; }
        public double? TooShallowDepthPercentage { get; set; }
        public double? AdequateCompressionRatePercentage { get; set; }
        public double? TooFastCompressionRatePercentage { get; set; }
        public double? TooSlowCompressionRatePercentage { get; set; }
        public double? AdequateCompressionReleasePercentage { get; set; }
        public double? AdequateHandPositionPercentage { get; set; }
        public double? CompressionDecompressionRatio { get; set; }
        public int? LongestPauseInSeconds { get; set; }
        public int? AveragePauseTimeMs { get; set; }
    }

    /// <summary>
    /// AverageVolumeMl is millilitres; every value is nullable.
    /// </summary>
    public class CprTrainingStatisticsVentilations
    {
        public int? VentilationCount { get; set; }
        public double? AverageVolumeMl { get; set; }
        public double? AverageVentilationsPerCycleCount { get; set; }
        public double? AdequateVolumePercentage { get; set; }
        public double? TooHighVolumePercentage { get; set; }
        public double? TooLowVolumePercentage { get; set; }
    }

    /// <summary>
    /// MovingAverageScoringMode is a plain int, separate from the ScoringMode enum setting.
    /// </summary>
    public class CprSettings
    {
        public bool IsTraining5InitialBreathsActive { get; set; }
        public int UserSelectedCompressionDepthUnits { get; set; }
        public bool IsHandpositionActive { get; set; }
        public int MovingAverageScoringMode { get; set; }
        public bool IsTrainingFeedbackActive { get; set; }
        public ScoringMode ScoringMode { get; set; }
        public bool IsVentilationAudioAlertsActive { get; set; }
    }
}
