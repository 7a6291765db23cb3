/*
 * Chart path of points with good and compression flags, serialized through a custom JSON
 * converter; AddRange skips points whose position is already present.
 */
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Life.Charts.Abstractions;
using Newtonsoft.Json;
using SkillReporter.Core.Infrastructure.JsonConverters;

namespace SkillReporter.Core.Models.Charts
{
    [JsonConverter(typeof(CompressionPathModelJsonConverter))]
    public class CompressionPathModel : AsyncSafeChartPath
    {
        public bool IsGood { get; set; }
        public bool IsCompression { get; set; }

        public CompressionPathModel(bool isGood)
        {
            IsGood = isGood;
        }

        /// <summary>
        /// Without an argument IsGood starts as true; the other constructor takes it explicitly.
        /// </summary>
        public CompressionPathModel()
        {
            IsGood = true;
        }

        public void AddRange(IEnumerable<IChartPoint> points)
        {
            if (points == null) return;

            // A point is added only when no existing value has the same Position, so an existing
            // point at that position is kept.
            foreach (var point in points)
                if (Values.FirstOrDefault(x => x.Position == point.Position) == null)
                    Add(point);
        }
    }
}
