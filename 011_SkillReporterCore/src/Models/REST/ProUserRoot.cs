/*
 * Four string fields name the requester, the impersonated user and two services; unlike the
 * neighbouring models, none carries a JsonProperty key name.
 */
namespace SkillReporter.Core.Models.REST;

using Newtonsoft.Json;

public class ProUserRoot
{
    public string RequestOwnerEmail { get; set; }
    public string ImpersonatedUserId { get; set; }
    public string OriginServiceId { get; set; }
    public string TargetServiceId { get; set; }
}
