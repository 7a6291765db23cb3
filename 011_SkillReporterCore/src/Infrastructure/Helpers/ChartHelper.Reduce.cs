using SkillReporter.Core.Models.Charts;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;

namespace SkillReporter.Core.Infrastructure.Helpers
{
    public static partial class ChartHelper
    {
        /// <summary>
        /// Copies a path keeping its first and last points, its marked points and any point at
        /// least minPointsIntervalMs after the last point kept.
        /// </summary>
        public static CompressionPathModel ReducePoints(CompressionPathModel path, int minPointsIntervalMs)
        {
            var reduced = new CompressionPathModel(path.IsGood) { IsCompression = path.IsCompression };

            for (var i = 0; i < path.Values.Count; i++)
            {
                var point = path.Values[i];
                var isMarked = point is CompressionPointModel compressionPoint && compressionPoint.PointType != default(CompressionPointType);

                if (i == 0 || i == path.Values.Count - 1 || isMarked
                    || (point.Position - reduced.Values[reduced.Values.Count - 1].Position).TotalMilliseconds >= minPointsIntervalMs)
                    reduced.Add(point);
            }

            return reduced;
        }
    }
}
