using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

/// <summary>
/// Answer of the login service's sign-in call.
/// </summary>
public class SignInResponse
{
    [JsonProperty("statusCode")]
    public int StatusCode { get; set; }

    /// <summary>
    /// Unlike the other keys, this one is matched in capitals.
    /// </summary>
    [JsonProperty("UID")]
    public string UID { get; set; }

    [JsonProperty("profile")]
    public ProfileModel Profile { get; set; }
}

/// <summary>
/// Only the two name fields of the profile are read.
/// </summary>
public class ProfileModel
{
    [JsonProperty("firstName")]
    public string FirstName { get; set; }

    [JsonProperty("lastName")]
    public string LastName { get; set; }
}
