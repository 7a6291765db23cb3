/*
 * Holds the reply that starts a registration: the status envelope plus a registration token.
 */
using System;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

public class StartRegistrationResponse
{
    [JsonProperty("callId")]
    public string CallId { get; set; }

    [JsonProperty("errorCode")]
    public int ErrorCode { get; set; }

    [JsonProperty("apiVersion")]
    public int ApiVersion { get; set; }

    [JsonProperty("statusCode")]
    public int StatusCode { get; set; }

    [JsonProperty("statusReason")]
    public string StatusReason { get; set; }

    [JsonProperty("time")]
    public DateTime Time { get; set; }

    /// <summary>
    /// The JSON key regToken is exposed as RegistrationToken, whereas RegistrationResponseModel
    /// keeps the name RegToken for the same key.
    /// </summary>
    [JsonProperty("regToken")]
    public string RegistrationToken { get; set; }
}
