/*
 * Shapes the JSON reply to a user-impersonation request for Newtonsoft.Json: a top-level record
 * that nests the impersonated user and three service descriptions (origin, target and
 * impersonation). The three service classes share one set of keys but differ in which keys they
 * type as string, bool or object, so check a field's CLR type in its own class before reading it.
 * Properties typed object take whatever JSON token arrives, including null, while non-nullable
 * bool and int properties get false or 0 when a key is absent.
 */
using System;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

public class ImpersonateUserResponseModel
{
    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// This is a plain email string; no nested owner object exists for it.
    /// </summary>
    [JsonProperty("requestOwnerEmail")]
    public string RequestOwnerEmail { get; set; }

    [JsonProperty("impersonatedUserId")]
    public string ImpersonatedUserId { get; set; }

    /// <summary>
    /// Holds the nested user details; Newtonsoft fills it separately from the ImpersonatedUserId
    /// string above.
    /// </summary>
    [JsonProperty("impersonatedUser")]
    public ImpersonatedUser ImpersonatedUser { get; set; }

    [JsonProperty("originServiceId")]
    public string OriginServiceId { get; set; }

    [JsonProperty("originService")]
    public OriginService OriginService { get; set; }

    [JsonProperty("targetServiceId")]
    public string TargetServiceId { get; set; }

    [JsonProperty("targetService")]
    public TargetService TargetService { get; set; }

    /// <summary>
    /// This is typed object, unlike OriginServiceId and TargetServiceId, so callers must cast or
    /// inspect the token rather than read a string.
    /// </summary>
    [JsonProperty("impersonationServiceId")]
    public object ImpersonationServiceId { get; set; }

    [JsonProperty("impersonationService")]
    public ImpersonationService ImpersonationService { get; set; }

    /// <summary>
    /// Newtonsoft parses the date text into a DateTime; a JSON null here would fail because
    /// DateTime is not nullable.
    /// </summary>
    [JsonProperty("created")]
    public DateTime Created { get; set; }

    [JsonProperty("reason")]
    public string Reason { get; set; }

    [JsonProperty("details")]
    public string Details { get; set; }

    /// <summary>
    /// IsComplete, IsValid and ShowBanner are separate flags, and nothing here ties one to another.
    /// </summary>
    [JsonProperty("isComplete")]
    public bool IsComplete { get; set; }

    [JsonProperty("isValid")]
    public bool IsValid { get; set; }

    [JsonProperty("showBanner")]
    public bool ShowBanner { get; set; }
}

/// <summary>
/// Holds the minimal identity of the impersonated user: an id and an identity id, plus email and
/// names.
/// </summary>
public class ImpersonatedUser
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("identityId")]
    public string IdentityId { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("firstName")]
    public string FirstName { get; set; }

    [JsonProperty("lastName")]
    public string LastName { get; set; }
}

/// <summary>
/// Describes a service in which IconUrl and ImpersonationFullfilmentUrl are strings and
/// ImpersonationServiceId and AllowIndividual are object. OriginService and TargetService type
/// those same keys the other way, with AllowIndividual as bool.
/// </summary>
public class ImpersonationService
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("iconUrl")]
    public string IconUrl { get; set; }

    [JsonProperty("serviceUrl")]
    public string ServiceUrl { get; set; }

    [JsonProperty("switcherDisplayName")]
    public object SwitcherDisplayName { get; set; }

    [JsonProperty("brandName")]
    public object BrandName { get; set; }

    /// <summary>
    /// A missing boolean key such as alwaysPresent leaves false, which cannot be told apart from an
    /// explicit false.
    /// </summary>
    [JsonProperty("alwaysPresent")]
    public bool AlwaysPresent { get; set; }

    /// <summary>
    /// SwitcherOrdering and InstanceLimitType are the only int fields in each service class.
    /// </summary>
    [JsonProperty("switcherOrdering")]
    public int SwitcherOrdering { get; set; }

    [JsonProperty("alwaysListInSwitcher")]
    public bool AlwaysListInSwitcher { get; set; }

    [JsonProperty("serviceRoles")]
    public object ServiceRoles { get; set; }

    [JsonProperty("availablePlans")]
    public object AvailablePlans { get; set; }

    [JsonProperty("allowImpersonation")]
    public bool AllowImpersonation { get; set; }

    [JsonProperty("impersonationServiceId")]
    public object ImpersonationServiceId { get; set; }

    [JsonProperty("impersonationFullfilmentUrl")]
    public string ImpersonationFullfilmentUrl { get; set; }

    /// <summary>
    /// The four count fields are object, so a number arrives boxed (Newtonsoft gives long for JSON
    /// integers) and must be converted before arithmetic.
    /// </summary>
    [JsonProperty("activeLicenceCount")]
    public object ActiveLicenceCount { get; set; }

    [JsonProperty("activeUserCount")]
    public object ActiveUserCount { get; set; }

    [JsonProperty("invitedUserCount")]
    public object InvitedUserCount { get; set; }

    [JsonProperty("totalInstancesCount")]
    public object TotalInstancesCount { get; set; }

    [JsonProperty("afterInvitationAcceptUrl")]
    public string AfterInvitationAcceptUrl { get; set; }

    [JsonProperty("canAddFromBackoffice")]
    public bool CanAddFromBackoffice { get; set; }

    [JsonProperty("subscriptionManagementPath")]
    public object SubscriptionManagementPath { get; set; }

    [JsonProperty("instanceLimitType")]
    public int InstanceLimitType { get; set; }

    [JsonProperty("allowIndividual")]
    public object AllowIndividual { get; set; }
}

/// <summary>
/// Describes the origin service, with the same key set as the other service classes but with
/// IconUrl as object and ImpersonationServiceId as string.
/// </summary>
public class OriginService
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("iconUrl")]
    public object IconUrl { get; set; }

    [JsonProperty("serviceUrl")]
    public string ServiceUrl { get; set; }

    [JsonProperty("switcherDisplayName")]
    public object SwitcherDisplayName { get; set; }

    [JsonProperty("brandName")]
    public object BrandName { get; set; }

    [JsonProperty("alwaysPresent")]
    public bool AlwaysPresent { get; set; }

    [JsonProperty("switcherOrdering")]
    public int SwitcherOrdering { get; set; }

    [JsonProperty("alwaysListInSwitcher")]
    public bool AlwaysListInSwitcher { get; set; }

    [JsonProperty("serviceRoles")]
    public object ServiceRoles { get; set; }

    [JsonProperty("availablePlans")]
    public object AvailablePlans { get; set; }

    [JsonProperty("allowImpersonation")]
    public bool AllowImpersonation { get; set; }

    [JsonProperty("impersonationServiceId")]
    public string ImpersonationServiceId { get; set; }

    [JsonProperty("impersonationFullfilmentUrl")]
    public object ImpersonationFullfilmentUrl { get; set; }

    [JsonProperty("activeLicenceCount")]
    public object ActiveLicenceCount { get; set; }

    [JsonProperty("activeUserCount")]
    public object ActiveUserCount { get; set; }

    [JsonProperty("invitedUserCount")]
    public object InvitedUserCount { get; set; }

    [JsonProperty("totalInstancesCount")]
    public object TotalInstancesCount { get; set; }

    [JsonProperty("afterInvitationAcceptUrl")]
    public string AfterInvitationAcceptUrl { get; set; }

    [JsonProperty("canAddFromBackoffice")]
    public bool CanAddFromBackoffice { get; set; }

    [JsonProperty("subscriptionManagementPath")]
    public object SubscriptionManagementPath { get; set; }

    [JsonProperty("instanceLimitType")]
    public int InstanceLimitType { get; set; }

    /// <summary>
    /// This is bool here, so a JSON null would fail to deserialize, whereas ImpersonationService
    /// accepts any token for this key.
    /// </summary>
    [JsonProperty("allowIndividual")]
    public bool AllowIndividual { get; set; }
}

/// <summary>
/// Describes the target service and matches OriginService field for field, yet it is a separate
/// class, so a value of one cannot be assigned to the other without copying.
/// </summary>
public class TargetService
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("iconUrl")]
    public object IconUrl { get; set; }

    [JsonProperty("serviceUrl")]
    public string ServiceUrl { get; set; }

    [JsonProperty("switcherDisplayName")]
    public object SwitcherDisplayName { get; set; }

    [JsonProperty("brandName")]
    public object BrandName { get; set; }

    [JsonProperty("alwaysPresent")]
    public bool AlwaysPresent { get; set; }

    [JsonProperty("switcherOrdering")]
    public int SwitcherOrdering { get; set; }

    [JsonProperty("alwaysListInSwitcher")]
    public bool AlwaysListInSwitcher { get; set; }

    [JsonProperty("serviceRoles")]
    public object ServiceRoles { get; set; }

    [JsonProperty("availablePlans")]
    public object AvailablePlans { get; set; }

    [JsonProperty("allowImpersonation")]
    public bool AllowImpersonation { get; set; }

    [JsonProperty("impersonationServiceId")]
    public string ImpersonationServiceId { get; set; }

    [JsonProperty("impersonationFullfilmentUrl")]
    public object ImpersonationFullfilmentUrl { get; set; }

    [JsonProperty("activeLicenceCount")]
    public object ActiveLicenceCount { get; set; }

    [JsonProperty("activeUserCount")]
    public object ActiveUserCount { get; set; }

    [JsonProperty("invitedUserCount")]
    public object InvitedUserCount { get; set; }

    [JsonProperty("totalInstancesCount")]
    public object TotalInstancesCount { get; set; }

    [JsonProperty("afterInvitationAcceptUrl")]
    public string AfterInvitationAcceptUrl { get; set; }

    [JsonProperty("canAddFromBackoffice")]
    public bool CanAddFromBackoffice { get; set; }

    [JsonProperty("subscriptionManagementPath")]
    public object SubscriptionManagementPath { get; set; }

    [JsonProperty("instanceLimitType")]
    public int InstanceLimitType { get; set; }

    [JsonProperty("allowIndividual")]
    public bool AllowIndividual { get; set; }
}
