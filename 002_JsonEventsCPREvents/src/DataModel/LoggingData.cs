/*
 * One log entry for Data's logging_data section; unset fields are written as null, not omitted.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class LoggingData
    {
        [JsonProperty("logging_level")]
        public string LoggingLevel { get; set; }

        [JsonProperty("log_message")]
        public string LogMessage { get; set; }

        [JsonProperty("backtrace")]
        public string Backtrace { get; set; }
    }
}
