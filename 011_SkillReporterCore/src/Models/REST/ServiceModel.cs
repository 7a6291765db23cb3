using System.Collections.Generic;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

/// <summary>
/// A service an organisation subscribes to, with the members allowed to use it.
/// </summary>
public class ServiceModel
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("serviceId")]
    public string ServiceId { get; set; }

    [JsonProperty("organizationId")]
    public string OrganizationId { get; set; }

    [JsonProperty("members")]
    public IEnumerable<MemberModel> Members { get; set; }
}

public class MemberModel
{
    [JsonProperty("role")]
    public RoleModel Role { get; set; }
}

public class RoleModel
{
    [JsonProperty("name")]
    public string Name { get; set; }
}
