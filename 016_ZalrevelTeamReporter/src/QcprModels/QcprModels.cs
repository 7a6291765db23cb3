namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels
{
    /// <summary>
    /// One compression as the manikin reports it; times in milliseconds from the session start.
    /// </summary>
    public interface ICompressionEvent
    {
        long StartTime { get; }
        long TimeToPeak { get; }
        long TimeToStop { get; }
        double MaxCompressionDepth { get; }
        int CompressionRate { get; }
        bool IncompleteRelease { get; }
        int HandPosition { get; }
        double ReleaseDepth { get; }
    }

    public interface IVentilationEvent
    {
        long StartTime { get; }
        long InflationTime { get; }
        int PeakVolume { get; }
        int VentilationRate { get; }
    }

    /// <summary>
    /// A time without compressions.
    /// </summary>
    public interface ICompressionInactivity
    {
        long StartTime { get; }
        long InactivityDuration { get; }
    }

    /// <summary>
    /// A shock, with the hands-off time around it.
    /// </summary>
    public interface IShockDeliveredEvent
    {
        long StartTime { get; }
        long PeriShock { get; }
    }

    /// <summary>
    /// A session score with the points each fault took off.
    /// </summary>
    public interface IScore
    {
        int TotalScore { get; }
        int FlowFractionScoreReduction { get; }
        int CompressionReleaseScoreReduction { get; }
        int CompressionDepthScoreReduction { get; }
        int CompressionDeepDepthScoreReduction { get; }
        int CompressionRateLowScoreReduction { get; }
        int CompressionRateHighScoreReduction { get; }
        int CompressionHandPositionScoreReduction { get; }
        int CompressionCyclesScoreReduction { get; }
        int VentilationShallowScoreReduction { get; }
        int VentilationExcessiveScoreReduction { get; }
        int VentilationRateLowScoreReduction { get; }
        int VentilationRateHighScoreReduction { get; }
        int VentilationCyclesScoreReduction { get; }
        int VentilationTooFewPreVentsScoreReduction { get; }
        int VentilationTooManyPreVentsScoreReduction { get; }
        int SlowInflationTimeScoreReduction { get; }
        int FastInflationTimeScoreReduction { get; }
    }
}
