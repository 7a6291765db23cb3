/*
 * JSON model for one dated user test. It holds the vacuum, leakage and bleed valve results as
 * integers under the single-letter keys V, L and B.
 */
using System;
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuUserTestStatistics
    {
        [JsonProperty("Date")]
        public DateTime Date { get; set; }

        [JsonProperty("V")]
        public int VacuumTestResult { get; set; }

        [JsonProperty("L")]
        public int LeakageTestResult { get; set; }

        [JsonProperty("B")]
        public int BleedValveTestResult { get; set; }
    }
}
