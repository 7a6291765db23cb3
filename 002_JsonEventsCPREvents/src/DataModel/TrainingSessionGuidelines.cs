/*
 * JSON model of the guideline set a session follows: two feature flags, nested compression and
 * ventilation limits, and the name of a base guideline.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class TrainingSessionGuidelines
    {
        [JsonProperty("is_training_5_initial_breaths_active")]
        public bool IsTraining5InitialBreathsActive { get; set; }

        [JsonProperty("is_score_reduction_on_to_deep_compression_active")]
        public bool IsScoreReductionOnToDeepCompressionActive { get; set; }

        [JsonProperty("compression_guideline")]
        public TrainingCompressionGuideline TrainingCompressionGuideline { get; set; }

        [JsonProperty("ventilation_guideline")]
        public TrainingVentilationGuideline TrainingVentilationGuideline { get; set; }

        /// <summary>
        /// A new instance starts with the value "AHA", and deserializing JSON that has no
        /// base_guideline key keeps that value.
        /// </summary>
        [JsonProperty("base_guideline")]
        public string TrainingBaseGuideline { get; set; } = "AHA";
    }
}
