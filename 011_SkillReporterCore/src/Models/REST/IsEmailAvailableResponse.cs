/*
 * Holds the reply to an email-availability check, visible only inside this assembly, with status
 * fields alongside the answer.
 */
using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

internal class IsEmailAvailableResponse
{
    [JsonProperty("gator")]
    public bool Gator { get; set; }

    [JsonProperty("callId")]
    public string CallId { get; set; }

    [JsonProperty("apiVersion")]
    public int ApiVersion { get; set; }

    [JsonProperty("statusCode")]
    public int StatusCode { get; set; }

    [JsonProperty("statusReason")]
    public string StatusReason { get; set; }

    /// <summary>
    /// Stays false when the key is missing, so an absent key reads as unavailable.
    /// </summary>
    [JsonProperty("isAvailable")]
    public bool IsAvailable { get; set; }

    [JsonProperty("errorCode")]
    public int ErrorCode { get; set; }
}
