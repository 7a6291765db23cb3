/*
 * Describes one error for Data's error_info section; its text fields are left out when null.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class ErrorInfo
    {
        [JsonProperty("error_code", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorCode { get; set; }

        [JsonProperty("error_category", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorCategory { get; set; }

        /// <summary>
        /// Serialized as error_message_to_user, separate from exception_message below.
        /// </summary>
        [JsonProperty("error_message_to_user", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        [JsonProperty("exception_message", NullValueHandling = NullValueHandling.Ignore)]
        public string ExceptionMessage { get; set; }

        [JsonProperty("error_stacktrace", NullValueHandling = NullValueHandling.Ignore)]
        public string Stacktrace { get; set; }

        /// <summary>
        /// The only member without NullValueHandling.Ignore; as a bool it is always written, false
        /// unless set.
        /// </summary>
        [JsonProperty("error_handled")]
        public bool IsErrorHandled { get; set; }
    }
}
