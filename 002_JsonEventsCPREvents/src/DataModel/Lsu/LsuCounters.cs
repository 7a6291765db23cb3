/*
 * JSON model for LSU event counters, each a plain int bound to a JSON key with the same name as
 * its property. A key missing from the input leaves its counter at zero, and serializing always
 * writes all thirteen counters.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuCounters
    {
        [JsonProperty("NumAutoOffsVac")]
        public int NumAutoOffsVac { get; set; }

        [JsonProperty("NumAutoOffsBatt")]
        public int NumAutoOffsBatt { get; set; }

        [JsonProperty("NumBattLows")]
        public int NumBattLows { get; set; }

        [JsonProperty("NumUserTests")]
        public int NumUserTests { get; set; }

        [JsonProperty("NumUserTestsOK")]
        public int NumUserTestsOK { get; set; }

        [JsonProperty("NumVacBuildErr")]
        public int NumVacBuildErr { get; set; }

        [JsonProperty("NumVacLeakErr")]
        public int NumVacLeakErr { get; set; }

        [JsonProperty("NumBleedValveErr")]
        public int NumBleedValveErr { get; set; }

        [JsonProperty("NumHwFail")]
        public int NumHwFail { get; set; }

        /// <summary>
        /// Usage counts come in week, month, year and total buckets.
        /// </summary>
        [JsonProperty("NumUsesThisWeek")]
        public int NumUsesThisWeek { get; set; }

        [JsonProperty("NumUsesThisMonth")]
        public int NumUsesThisMonth { get; set; }

        [JsonProperty("NumUsesThisYear")]
        public int NumUsesThisYear { get; set; }

        [JsonProperty("NumUsesTotal")]
        public int NumUsesTotal { get; set; }
    }
}
