/*
 * Holds the reply to an OTP request: the common status envelope plus VToken.
 */
using System;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

public class RequestOTPResponseModel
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
    /// The vToken value is the only payload beyond the status fields, and it stays null when the
    /// key is absent.
    /// </summary>
    [JsonProperty("vToken")]
    public string VToken { get; set; }
}
