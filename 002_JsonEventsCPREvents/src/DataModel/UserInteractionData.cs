/*
 * JSON model of a UI interaction: the page context, an optional element name and an optional
 * nested TransitionData, with the optional parts left out when null.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class UserInteractionData
    {
        [JsonProperty("page_context")]
        public string PageContext { get; set; }

        [JsonProperty("page_element_name", NullValueHandling = NullValueHandling.Ignore)]
        public string PageElementName { get; set; }

        [JsonProperty("transaction_data", NullValueHandling = NullValueHandling.Ignore)]
        public TransitionData TransitionData { get; set; }
    }
}
