/*
 * JSON model for LSU battery figures: the charge count, total minutes and average minutes, mapped
 * to the keys Chargings, Tot_Mins and Avg_Mins.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuBatteryStatistics
    {
        [JsonProperty("Chargings")]
        public int NumberOfCharges { get; set; }

        [JsonProperty("Tot_Mins")]
        public int TotalMinutes { get; set; }

        [JsonProperty("Avg_Mins")]
        public int AverageMinutes { get; set; }
    }
}
