/*
 * Filters a chart's areas, points and paths to those the drawing context reports as in view. Each
 * result goes into a synchronized collection that is exposed read-only and kept out of JSON. Each
 * set is rebuilt as a new list and swapped in with one Reset call. Only AsyncSafeChartPath paths
 * are considered, and each of them filters its own points first.
 */
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Helpers.ThreadSafe;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using Newtonsoft.Json;

namespace SkillReporter.Core.Models.Charts
{
    public class AsyncSafeChartData : ChartData
    {
        private readonly SynchronizedObservableCollection<IChartArea> visibleAreas = new SynchronizedObservableCollection<IChartArea>();
        private readonly SynchronizedObservableCollection<IChartPoint> visiblePoints = new SynchronizedObservableCollection<IChartPoint>();
        private readonly SynchronizedObservableCollection<IChartPath> visiblePaths = new SynchronizedObservableCollection<IChartPath>();
        /// <summary>
        /// Start index for live passes. Only live passes write it, and always with an index at or
        /// above its current value, so it never decreases.
        /// </summary>
        private int liveOffset;

        [JsonIgnore]
        public IReadOnlyCollection<IChartArea> VisibleAreasAsyncSafe => visibleAreas;
        [JsonIgnore]
        public IReadOnlyCollection<IChartPoint> VisiblePointsAsyncSafe => visiblePoints;
        [JsonIgnore]
        public IReadOnlyCollection<IChartPath> VisiblePathsAsyncSafe => visiblePaths;

        public void SetVisibleContextAsyncSafe(IChartDrawingContext drawingContext, bool isLive = false)
        {
            var newVisibleAreas = new List<IChartArea>();

            for (var i = 0; i < Areas.Count; i++)
            {
                // if visible context is in area
                if (!drawingContext.IsInView(Areas[i].From, Areas[i].To) || !drawingContext.IsInView(Areas[i].Min, Areas[i].Max)) 
                    continue;

                newVisibleAreas.Add(Areas[i]);
            }

            visibleAreas.Reset(newVisibleAreas);

            var newVisiblePoints = new List<IChartPoint>();

            for (var i = 0; i < Points.Count; i++)
            {
                // A point is kept only when both its position and its value are in view.
                if (!drawingContext.IsInView(Points[i].Position) || !drawingContext.IsInView(Points[i].Value)) 
                    continue;

                newVisiblePoints.Add(Points[i]);
            }

            visiblePoints.Reset(newVisiblePoints);

            var newVisiblePaths = new List<IChartPath>();

            for (var i = isLive ? liveOffset : 0; i < Paths.Count; i++)
            {
                if (Paths.Count > i && Paths[i] is AsyncSafeChartPath asyncSafe)
                {
                    asyncSafe.SetVisibleContextAsyncSafe(drawingContext);

                    if (asyncSafe.VisiblePointsAsyncSafe?.Any() == true)
                        newVisiblePaths.Add(Paths[i]);
                    else
                    {
                        // A path with nothing in view whose last value lies before the view's
                        // start moves the live start to its index. For example, if path 3
                        // qualifies, the next live pass begins at path 3.
                        if (isLive && asyncSafe.Values.LastOrDefault()?.Position < drawingContext.From)
                            liveOffset = i;
                    }
                }
            }

            visiblePaths.Reset(newVisiblePaths);
        }
    }
}
