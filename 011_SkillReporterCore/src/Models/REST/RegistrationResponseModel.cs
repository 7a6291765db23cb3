/*
 * Holds the registration reply for Newtonsoft.Json: status and error fields, account flags, paired
 * date and numeric-timestamp fields, nested emails and profile, and a registration token.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

public class RegistrationResponseModel
{
    [JsonProperty("callId")]
    public string CallId { get; set; }

    /// <summary>
    /// ErrorCode, StatusCode and ApiVersion default to 0 when absent, while ErrorDetails and
    /// ErrorMessage stay null.
    /// </summary>
    [JsonProperty("errorCode")]
    public int ErrorCode { get; set; }

    [JsonProperty("errorDetails")]
    public string ErrorDetails { get; set; }

    [JsonProperty("errorMessage")]
    public string ErrorMessage { get; set; }

    [JsonProperty("apiVersion")]
    public int ApiVersion { get; set; }

    [JsonProperty("statusCode")]
    public int StatusCode { get; set; }

    [JsonProperty("statusReason")]
    public string StatusReason { get; set; }

    [JsonProperty("time")]
    public DateTime Time { get; set; }

    /// <summary>
    /// Bound to the upper-case key UID, unlike NewZalrevelUserModel, which uses uid.
    /// </summary>
    [JsonProperty("UID")]
    public string UID { get; set; }

    [JsonProperty("created")]
    public DateTime Created { get; set; }

    /// <summary>
    /// Read as long like the other timestamps here, so a millisecond value fits.
    /// </summary>
    [JsonProperty("createdTimestamp")]
    public long CreatedTimestamp { get; set; }

    [JsonProperty("emails")]
    public Emails Emails { get; set; }

    [JsonProperty("isActive")]
    public bool IsActive { get; set; }

    [JsonProperty("isRegistered")]
    public bool IsRegistered { get; set; }

    [JsonProperty("isVerified")]
    public bool IsVerified { get; set; }

    /// <summary>
    /// Each DateTime such as lastUpdated has a long Timestamp sibling; the two are parsed
    /// independently and never checked against each other.
    /// </summary>
    [JsonProperty("lastUpdated")]
    public DateTime LastUpdated { get; set; }

    [JsonProperty("lastUpdatedTimestamp")]
    public long LastUpdatedTimestamp { get; set; }

    [JsonProperty("oldestDataUpdated")]
    public DateTime OldestDataUpdated { get; set; }

    [JsonProperty("oldestDataUpdatedTimestamp")]
    public long OldestDataUpdatedTimestamp { get; set; }

    [JsonProperty("profile")]
    public RegistrationProfile Profile { get; set; }

    /// <summary>
    /// Kept as a single string, not a list.
    /// </summary>
    [JsonProperty("socialProviders")]
    public string SocialProviders { get; set; }

    [JsonProperty("regToken")]
    public string RegToken { get; set; }
}

public class Emails
{
    /// <summary>
    /// Verified entries are object while unverified entries are string, so a verified item must be
    /// converted before it is used as text.
    /// </summary>
    [JsonProperty("verified")]
    public List<object> Verified { get; set; }

    [JsonProperty("unverified")]
    public List<string> Unverified { get; set; }
}

/// <summary>
/// Holds only part of the registered profile: the email and the names.
/// </summary>
public class RegistrationProfile
{
    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("firstName")]
    public string FirstName { get; set; }

    [JsonProperty("lastName")]
    public string LastName { get; set; }
}
