/*
 * JSON model for one runtime entry: an integer Setting together with its Count and Mins totals.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuRuntimeStatistics
    {
        [JsonProperty("Setting")]
        public int Setting { get; set; }

        [JsonProperty("Count")]
        public int Count { get; set; }

        [JsonProperty("Mins")]
        public int Minutes { get; set; }
    }
}
