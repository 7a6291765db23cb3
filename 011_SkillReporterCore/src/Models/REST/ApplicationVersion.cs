using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

/// <summary>
/// The newest published version of the application and where to download it.
/// </summary>
public class ApplicationVersion
{
    [JsonProperty("version")]
    public string Version { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; }
}

/// <summary>
/// Root of the application version document.
/// </summary>
public class ApplicationVersionRoot
{
    [JsonProperty("updates")]
    public ApplicationVersion Updates { get; set; }
}
