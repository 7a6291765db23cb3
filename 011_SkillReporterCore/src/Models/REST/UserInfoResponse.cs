using System.Collections.Generic;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

/// <summary>
/// The signed-in user as the connect API describes them.
/// </summary>
public class UserInfoResponse
{
    [JsonProperty("identityId")]
    public string IdentityId { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("firstName")]
    public string FirstName { get; set; }

    [JsonProperty("lastName")]
    public string LastName { get; set; }

    /// <summary>
    /// Services come both with the user and with the current organization; the two lists are kept
    /// apart.
    /// </summary>
    [JsonProperty("services")]
    public IEnumerable<ServiceModel> Services { get; set; }

    [JsonProperty("currentOrganization")]
    public OrganizationModel CurrentOrganization { get; set; }
}

/// <summary>
/// Only the id and the services of the organization are read.
/// </summary>
public class OrganizationModel
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("services")]
    public ServiceModel[] Services { get; set; }
}
