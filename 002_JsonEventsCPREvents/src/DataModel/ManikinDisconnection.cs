/*
 * Records whether the user started the disconnect; serializes as false by default.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class ManikinDisconnection
    {
        [JsonProperty("is_manikin_disconnect_user_initiated")]
        public bool IsDisconnectedFromUser { get; set; }
    }
}
