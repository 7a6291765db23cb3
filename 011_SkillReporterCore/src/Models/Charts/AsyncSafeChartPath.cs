/*
 * Builds the chart path's visible points, plus one neighbouring point beyond each edge of the
 * view, and publishes them as a read-only collection. SetVisibleContextAsyncSafe fills a local
 * list and assigns the property only at the end, so readers see either the previous collection or
 * the finished new one. The private helpers scan Values linearly.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Zalrevel.Helpers.Logging.TimeTracking;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;

using SkiaSharp;

namespace SkillReporter.Core.Models.Charts
{
    public class AsyncSafeChartPath : ChartPath
    {
        #region properties
        public IReadOnlyCollection<IChartPoint> VisiblePointsAsyncSafe { get; private set; }
        #endregion

        #region set visible context AsyncSafe
        public void SetVisibleContextAsyncSafe(IChartDrawingContext drawingContext)
        {
            using var timeTracker = this.TimeTracker();

            var visiblePoints = new List<IChartPoint>();

            for (var i = 0; i < Values.Count; i++)
                if (drawingContext.IsInView(Values[i].Position))
                    visiblePoints.Add(Values[i]);

            // Neighbours are added only when something is in view; with no visible points the
            // result stays empty.
            if (visiblePoints.Any())
            {
                // Positions [1,2,5,9] with From 3 and To 6: visible is [5], 2 goes in front, 9
                // goes after, giving [2,5,9].
                if (Contains(Values, p => p.Position < drawingContext.From))
                   visiblePoints.Insert(0, FindLast(Values, p => p.Position < drawingContext.From));

                if (Contains(Values, p => p.Position > drawingContext.To))
                   visiblePoints.Add(FindFirst(Values, p => p.Position > drawingContext.To));
            }

            VisiblePointsAsyncSafe = new ReadOnlyCollection<IChartPoint>(visiblePoints);
        }
        #endregion

        #region Helper Methods
        private bool Contains(IList<IChartPoint> points, System.Func<IChartPoint, bool> predicate)
        {
            for (var i = 0; i < points.Count; i++)
                if (predicate(points[i]))
                    return true;

            return false;
        }

        private IChartPoint FindFirst(IList<IChartPoint> points, System.Func<IChartPoint, bool> predicate)
        {
            for (var i = 0; i < points.Count; i++)
                if (predicate(points[i]))
                    return points[i];

            return null;
        }

        /// <summary>
        /// Scans from the end, returning the last matching point in list order.
        /// </summary>
        private IChartPoint FindLast(IList<IChartPoint> points, System.Func<IChartPoint, bool> predicate)
        {
            for (var i = points.Count - 1; i >= 0; i--)
                if (predicate(points[i]))
                    return points[i];

            return null;
        }
        #endregion
    }
}
