/*
 * JSON model for one dated device status entry: an error string under Err and an integer under
 * Value.
 */
using System;
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuDeviceStatusStatistics
    {
        [JsonProperty("Date")]
        public DateTime Date { get; set; }

        [JsonProperty("Err")]
        public string Error { get; set; }

        [JsonProperty("Value")]
        public int Value { get; set; }
    }
}
