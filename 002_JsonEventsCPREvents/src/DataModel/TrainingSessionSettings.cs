/*
 * JSON model of per-session settings. It holds the session id and an optional SessionType, toggles
 * for feedback, hand position, compression-decompression ratio and ventilation audio alerts, the
 * chosen depth unit, and the lower and upper score limits.
 */
using JsonEvents.CPREvents.Enums;
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class TrainingSessionSettings
    {
        [JsonProperty("training_session_id")]
        public string TrainingSessionId { get; set; }

        [JsonProperty("session_type")]
        public SessionType? SessionType { get; set; }

        /// <summary>
        /// These toggles are plain bools, so each one is always written and reads false when its
        /// key is missing from the input.
        /// </summary>
        [JsonProperty("is_Training_feedback_active")]
        public bool IsTrainingFeedbackActive { get; set; }

        [JsonProperty("is_handposition_active")]
        public bool IsHandPositionActive { get; set; }

        [JsonProperty("is_compression_descompression_ratio_active")]
        public bool IsCompressionDescompressionRatioActive { get; set; }

        [JsonProperty("is_ventilation_audio_alerts_active")]
        public bool IsVentilationAudioAlertsActive { get; set; }

        [JsonProperty("user_selected_compression_depth_units")]
        public string UserSelectedCompressionDepthUnits { get; set; }

        /// <summary>
        /// The score limits are doubles and default to 0 when absent from the JSON.
        /// </summary>
        [JsonProperty("lower_limit_score_level_percentage")]
        public double LowerLimitScoreLevelPercentage { get; set; }

        [JsonProperty("upper_limit_score_level_percentage")]
        public double UpperLimitScoreLevelPercentage { get; set; }
    }
}
