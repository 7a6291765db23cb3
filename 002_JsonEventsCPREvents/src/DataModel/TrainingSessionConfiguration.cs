/*
 * JSON model of the session setup: the expected duration in milliseconds, the CPR protocol name,
 * the moving-average scoring mode and the participant count.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class TrainingSessionConfiguration
    {
        [JsonProperty("training_session_expected_duration_ms", NullValueHandling = NullValueHandling.Ignore)]
        public int? TrainingSessionExpectedDurationMs { get; set; }

        /// <summary>
        /// The protocol is always written, as null when unset, while the other three properties are
        /// dropped from the output when null.
        /// </summary>
        [JsonProperty("cpr_protocol")]
        public string TrainingProtocol { get; set; }

        [JsonProperty("moving_average_scoring_mode", NullValueHandling = NullValueHandling.Ignore)]
        public string MovingAverageScoreMode { get; set; }

        [JsonProperty("number_of_participants", NullValueHandling = NullValueHandling.Ignore)]
        public int? NumberOfParticipants { get; set; }
    }
}
