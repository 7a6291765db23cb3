/*
 * Chart path with a good flag, serialized through RatePathModelJsonConverter rather than the
 * default JSON handling.
 */
using Newtonsoft.Json;
using Zalrevel.Life.Charts.Abstractions;
using SkillReporter.Core.Infrastructure.JsonConverters;

namespace SkillReporter.Core.Models.Charts
{
    [JsonConverter(typeof(RatePathModelJsonConverter))]
    public class RatePathModel : AsyncSafeChartPath
    {
        public bool IsGood { get; set; }
    }
}
