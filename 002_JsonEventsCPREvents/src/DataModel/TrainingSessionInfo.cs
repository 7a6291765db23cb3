/*
 * JSON model of session results: the measured duration, an optional SessionEvaluation and an
 * upload flag.
 */
using JsonEvents.CPREvents.Enums;
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class TrainingSessionInfo
    {
        [JsonProperty("training_session_measured_duration_ms", NullValueHandling = NullValueHandling.Ignore)]
        public int? MeasuredTrainingSessionDurationSeconds { get; set; }

        [JsonProperty("cpr_session_evaluation", NullValueHandling = NullValueHandling.Ignore)]
        public SessionEvaluation? SessionEvaluation { get; set; }

        /// <summary>
        /// This is nullable with no ignore setting, so an unknown upload outcome serializes as null
        /// rather than false.
        /// </summary>
        [JsonProperty("is_uploaded_successfully")]
        public bool? IsUploadedSuccessfully { get; set; }
    }
}
