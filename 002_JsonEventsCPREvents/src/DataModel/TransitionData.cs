/*
 * JSON model for an interaction's type and optional value; a null value is left out of the output.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class TransitionData
    {
        [JsonProperty("interaction_type")]
        public string InteractionType { get; set; }

        [JsonProperty("interaction_value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }
}
