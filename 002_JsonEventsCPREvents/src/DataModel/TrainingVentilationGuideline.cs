/*
 * JSON model of the ventilation targets: volume limits in millilitres and rate limits in
 * ventilations per minute, each held as a max and a min int.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class TrainingVentilationGuideline
    {
        [JsonProperty("max_volume_ml")]
        public int VentilationGuidelineMaxVolumeMl { get; set; }

        [JsonProperty("min_volume_ml")]
        public int VentilationGuidelineMinVolumeMl { get; set; }

        [JsonProperty("max_rate_vent_per_minute")]
        public int VentilationGuidelineMaxRateVentPerMinute { get; set; }

        [JsonProperty("min_rate_vent_per_minute")]
        public int VentilationGuidelineMinRateVentPerMinute { get; set; }
    }
}
