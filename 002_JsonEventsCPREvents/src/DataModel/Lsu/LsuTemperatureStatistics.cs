/*
 * JSON model that pairs a Range, read as an array of integers, with a Count.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuTemperatureStatistics
    {
        [JsonProperty("Range")]
        public List<int> Range { get; set; }

        [JsonProperty("Count")]
        public int Count { get; set; }
    }
}
