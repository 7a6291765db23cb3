/*
 * Holds the reply to an OTP update, which carries only the status envelope (call id, error code,
 * API version, status code, reason and time) and no payload field.
 */
using System;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

public class UpdateOTPResponseModel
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
}
