using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

/// <summary>
/// Request body that claims a licence seat for this device.
/// </summary>
public class CreateSessionModel
{
    [JsonProperty("subscriptionId")]
    public string SubscriptionId { get; set; }

    [JsonProperty("identityId")]
    public string IdentityId { get; set; }

    [JsonProperty("deviceId")]
    public string DeviceId { get; set; }

    [JsonProperty("deviceInfo")]
    public string DeviceInfo { get; set; }
}
