/*
 * Holds the fields of a session record; Refit's AliasAs attributes give the camel-case names used
 * when the object is sent as request parameters.
 */
using System;

using Refit;

namespace SkillReporter.Core.Models.REST;

public class GetSessionModel
{
    [AliasAs("firstName")]
    public string FirstName { get; set; }

    [AliasAs("lastName")]
    public string LastName { get; set; }

    [AliasAs("email")]
    public string Email { get; set; }

    [AliasAs("identityId")]
    public string IdentityId { get; set; }

    [AliasAs("deviceId")]
    public string DeviceId { get; set; }

    [AliasAs("subscriptionId")]
    public string SubscriptionId { get; set; }

    /// <summary>
    /// State stays a raw integer; no enum mapping is applied here.
    /// </summary>
    [AliasAs("state")]
    public int State { get; set; }

    [AliasAs("created")]
    public DateTime Created { get; set; }

    [AliasAs("updated")]
    public DateTime Updated { get; set; }

    [AliasAs("deviceInfo")]
    public string DeviceInfo { get; set; }

    [AliasAs("softwareInfo")]
    public string SoftwareInfo { get; set; }
}
