/*
 * JSON model for a session's scoring results: an improvement hint plus compression, ventilation,
 * hand position, flow fraction and pause figures. Every numeric property is nullable and none has
 * an ignore setting. A figure left unset is therefore written as JSON null instead of zero, which
 * lets a reader tell a missing value from a real 0.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class TrainingSessionScoreData
    {
        [JsonProperty("hint_for_improvement")]
        public string ImprovementHint { get; set; }

        /// <summary>
        /// The total, compression and ventilation scores are doubles, so fractional percentages
        /// such as 87.5 keep their decimals through serialization.
        /// </summary>
        [JsonProperty("total_score_percentage")]
        public double? TotalScorePercentage { get; set; }

        [JsonProperty("compression_score_percentage")]
        public double? CompressionScorePercentage { get; set; }

        [JsonProperty("compression_count")]
        public int? CompressionCount { get; set; }

        [JsonProperty("ventilation_count")]
        public int? VentilationCount { get; set; }

        [JsonProperty("ventilation_score_percentage")]
        public double? VentilationScorePercentage { get; set; }

        /// <summary>
        /// The volume breakdown gives too low, too high and adequate shares, followed by the
        /// average volume in millilitres.
        /// </summary>
        [JsonProperty("too_low_volume_percentage")]
        public double? VentilationsTooLowVolumePercentage { get; set; }

        [JsonProperty("too_high_volume_percentage")]
        public double? VentilationsTooHighVolumePercentage { get; set; }

        [JsonProperty("adequate_volume_percentage")]
        public double? VentilationsAdequateVolumePercentage { get; set; }

        [JsonProperty("average_volume_ml")]
        public double? AverageVentilationVolumeMl { get; set; }

        /// <summary>
        /// This per-cycle average is an int, whereas the compressions per-cycle average further
        /// down is a double.
        /// </summary>
        [JsonProperty("average_ventilations_per_cycle_count")]
        public int? AverageVentilationsPerCycleCount { get; set; }

        [JsonProperty("flow_fraction_percentage")]
        public double? FlowFractionPercentage { get; set; }

        /// <summary>
        /// The depth fields are the average depth in millimetres plus the full release, adequate,
        /// too shallow and too deep shares.
        /// </summary>
        [JsonProperty("average_depth_mm")]
        public double? AverageCompressionDepthMm { get; set; }

        [JsonProperty("adequate_compression_release_percentage")]
        public double? CompressionsCompleteReleasePercentage { get; set; }

        [JsonProperty("adequate_depth_percentage")]
        public double? CompressionsAdequateDepthPercentage { get; set; }

        [JsonProperty("too_shallow_depth_percentage")]
        public double? CompressionsTooShallowPercentage { get; set; }

        [JsonProperty("too_deep_depth_percentage")]
        public double? CompressionsTooDeepPercentage { get; set; }

        /// <summary>
        /// The rate fields are the adequate, too fast and too slow shares, then the average rate
        /// and the compressions per cycle.
        /// </summary>
        [JsonProperty("adequate_compression_rate_percentage")]
        public double? AdequateCompressionRatePercentage { get; set; }

        [JsonProperty("too_fast_compression_rate_percentage")]
        public double? TooFastCompressionRatePercentage { get; set; }

        [JsonProperty("too_slow_compression_rate_percentage")]
        public double? TooSlowCompressionRatePercentage { get; set; }

        [JsonProperty("average_compression_rate")]
        public double? AverageCompressionRate { get; set; }

        [JsonProperty("average_compressions_per_cycle_count")]
        public double? AverageCompressionPerCycleCount { get; set; }

        /// <summary>
        /// The hand position share and the compression to decompression ratio are both doubles.
        /// </summary>
        [JsonProperty("adequate_hand_position_percentage")]
        public double? CompressionsWithCorrectHandPositionPercentage { get; set; }

        [JsonProperty("compression_decompression_ratio")]
        public double? CompressionDecompressionRatio { get; set; }

        /// <summary>
        /// These per-session counts use the same JSON keys as the lifetime totals in
        /// ManikinLifeTimeData.
        /// </summary>
        [JsonProperty("foreign_objects_removed_count")]
        public int? ForeignObjectsRemovedCount { get; set; }

        [JsonProperty("baby_cries_count")]
        public int? BabyCriesCount { get; set; }

        /// <summary>
        /// The pause fields mix units by key: the average pause is in milliseconds as a long, the
        /// longest pause is in seconds, and the rest are plain doubles.
        /// </summary>
        [JsonProperty("number_of_hands_off_pauses")]
        public int? NumberOfHandsOffPauses { get; set; }

        [JsonProperty("average_pause_time_ms")]
        public long? AveragePauseTimeMs { get; set; }

        [JsonProperty("percentage_of_other_pauses")]
        public double? PercentOfOtherPauses { get; set; }

        [JsonProperty("average_time_of_other_pauses")]
        public double? AvgTimeOtherPausesSecs { get; set; }

        [JsonProperty("longest_pause_in_seconds")]
        public double? LongestPauseInSeconds { get; set; }

        [JsonProperty("percentage_ventilation_pauses")]
        public double? PercentageVentilationPauses { get; set; }

        [JsonProperty("average_ventilation_pauses")]
        public double? AvgVentilationPauses { get; set; }

        [JsonProperty("average_shock_pauses")]
        public double? AvgShockPauses { get; set; }

        [JsonProperty("percentage_shock_pauses")]
        public double? PercentageShockPauses { get; set; }
    }
}
