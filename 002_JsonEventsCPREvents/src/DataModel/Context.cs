/*
 * Carries optional identifiers that tie an event to organisations, users, a manikin connection and
 * a training session. Every property is left out of the JSON when null, so an unset Context
 * serializes as an empty object.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class Context
    {
        /// <summary>
        /// NullValueHandling.Ignore on each attribute lets callers set only the identifiers they
        /// know; empty strings are still written.
        /// </summary>
        [JsonProperty("simcapture_organisation_id", NullValueHandling = NullValueHandling.Ignore)]
        public string SimCaptureOrganisationId { get; set; }

        [JsonProperty("simcapture_user_id", NullValueHandling = NullValueHandling.Ignore)]
        public string SimCaptureUserId { get; set; }

        [JsonProperty("zalrevel_connect_organisation_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ZalrevelConnectOrganisationId { get; set; }

        [JsonProperty("zalrevel_connect_user_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ZalrevelConnectUserId { get; set; }

        [JsonProperty("manikin_connect_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ManikinConnectId { get; set; }

        [JsonProperty("manikin_connection_type", NullValueHandling = NullValueHandling.Ignore)]
        public string ManikinConnectionType { get; set; }

        [JsonProperty("training_session_id", NullValueHandling = NullValueHandling.Ignore)]
        public string TrainingSessionId { get; set; }
    }
}
