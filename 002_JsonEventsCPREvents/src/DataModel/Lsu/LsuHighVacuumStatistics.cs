/*
 * JSON wrapper holding one integer, the minutes under High_Vacuum_Mins.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuHighVacuumStatistics
    {
        [JsonProperty("High_Vacuum_Mins")]
        public int HighVacuumMinutes { get; set; }
    }
}
