namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.SessionResults
{
    public class SessionInfo
    {
        public EpisodeDuration EpisodeDuration { get; set; }
        /// <summary>
        /// Seconds, held as a double.
        /// </summary>
        public double ExpectedSessionDurationSec { get; set; }
        public string SessionId { get; set; }
        public int SessionProtocol { get; set; }
        /// <summary>UTC ticks of the session start.</summary>
        public long SessionStartTimeUtc { get; set; }
    }

    /// <summary>
    /// Three longs with no unit stated. LengthOfEpisode is stored on its own, not derived here from
    /// the two timestamps.
    /// </summary>
    public class EpisodeDuration
    {
        public long LengthOfEpisode { get; set; }
        public long StartTimeStamp { get; set; }
        public long StopTimeStamp { get; set; }
    }

    /// <summary>
    /// All values are ints that read 0 when unset. Nothing here derives TotalScore or the part
    /// scores from the reductions.
    /// </summary>
    public class Score
    {
        public int VentCyclesScoreReduction { get; set; }
        public int VentRateLowScoreReduction { get; set; }
        public int VentRateHighScoreReduction { get; set; }
        public int VentExcessiveScoreReduction { get; set; }
        public int VentShallowScoreReduction { get; set; }
        public int VentilationScore { get; set; }
        public int CompCyclesScoreReduction { get; set; }
        public int PreVentsTooFewScoreReduction { get; set; }
        public int CompHandPosScoreReduction { get; set; }
        public int CompDeepDepthScoreReduction { get; set; }
        public int CompDepthScoreReduction { get; set; }
        public int CompReleaseReductionScore { get; set; }
        public int FlowFractionScoreReduction { get; set; }
        public int CompressionScore { get; set; }
        public int TotalScore { get; set; }
        public int CompRateHighScoreReduction { get; set; }
        public int PreVentsTooManyScoreReduction { get; set; }
    }

    /// <summary>
    /// Nullable, so a reduction that was never applied stays null rather than 0.
    /// </summary>
    public class AdditionalScoring
    {
        public int? InflationTimeFastScoreReduction { get; set; }
        public int? InflationTimeSlowScoreReduction { get; set; }
        public int? VentsPerMinuteSlowScoreReduction { get; set; }
        public int? VentsPerMinuteFastScoreReduction { get; set; }
    }
}
