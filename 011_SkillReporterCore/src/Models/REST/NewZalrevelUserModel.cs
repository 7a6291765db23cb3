/*
 * Holds the new-user payload for Newtonsoft, with uid, email and names; the UID property is bound
 * to the lowercase key uid.
 */
using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

public class NewZalrevelUserModel
{
    [JsonProperty("uid")]
    public string UID { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("firstName")]
    public string FirstName { get; set; }

    [JsonProperty("lastName")]
    public string LastName { get; set; }
}
