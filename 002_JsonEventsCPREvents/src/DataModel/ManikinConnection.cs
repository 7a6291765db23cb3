/*
 * Connection delay in ms; a null value is still written, as null.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class ManikinConnection
    {
        [JsonProperty("time_to_connect_ms")]
        public long? TimeToConnectInMs { get; set; }
    }
}
