/*
 * JSON model of the compression targets for a session: depth limits in millimetres and rate limits
 * in compressions per minute, each held as a max and a min int.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class TrainingCompressionGuideline
    {
        [JsonProperty("max_depth_mm")]
        public int CompressionGuidelineMaxDepthMm { get; set; }

        [JsonProperty("min_depth_mm")]
        public int CompressionGuidelineMinDepthMm { get; set; }

        [JsonProperty("max_rate_comp_per_minute")]
        public int CompressionGuidelineMaxRateCompPerMinute { get; set; }

        [JsonProperty("min_rate_comp_per_minute")]
        public int CompressionGuidelineMinRateCompPerMinute { get; set; }
    }
}
