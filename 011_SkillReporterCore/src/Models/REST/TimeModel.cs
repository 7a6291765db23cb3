using System;

using Newtonsoft.Json;

namespace SkillReporter.Core.Models.REST;

/// <summary>
/// Answer of the time service.
/// </summary>
public class TimeModel
{
    [JsonProperty("currentDateTime")]
    public DateTime? CurrentDateTime { get; set; }
}
