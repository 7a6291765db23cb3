using System;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

/// <summary>
/// The organisation's current subscription of the application's service.
/// </summary>
public class OrganizationServiceModel
{
    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// Not sent by the server; set from the plan and tier after reading.
    /// </summary>
    [JsonProperty("isFree")]
    public bool IsFree { get; set; }

    [JsonProperty("isActive")]
    public bool IsActive { get; set; }

    [JsonProperty("isValid")]
    public bool IsValid { get; set; }

    [JsonProperty("isTrial")]
    public bool IsTrial { get; set; }

    [JsonProperty("expirationDate")]
    public DateTime? ExpirationDate { get; set; }

    [JsonProperty("trialExpirationDate")]
    public DateTime? TrialExpirationDate { get; set; }

    [JsonProperty("plan")]
    public IdModel Plan { get; set; }

    [JsonProperty("tier")]
    public IdModel Tier { get; set; }
}

public class IdModel
{
    [JsonProperty("id")]
    public string Id { get; set; }
}
