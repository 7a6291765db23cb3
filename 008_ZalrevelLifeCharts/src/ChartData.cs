/*
 * Keeps the chart's areas, points and paths in synchronized observable collections.
 * SetVisibleContext filters each of them against a drawing context into read-only visible
 * snapshots. The Get methods scan all three sources to find the overall time and value extent. The
 * visible snapshots are rebuilt only by SetVisibleContext, so after any data change it must be
 * called again before they match the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Helpers.ThreadSafe;
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Internals;
using System.Collections.ObjectModel;

namespace Zalrevel.Life.Charts
{
    public class ChartData : IChartData
    {
        /// <summary>
        /// The field is readonly, so the setter passes the new items to Reset on this same instance
        /// instead of replacing the collection.
        /// </summary>
        private readonly SynchronizedObservableCollection<IChartArea> _areas = new SynchronizedObservableCollection<IChartArea>();
        public IList<IChartArea> Areas
        {
            get => _areas;
            set => _areas.Reset(value);
        }
        /// <summary>
        /// Starts empty and is replaced only by SetVisibleContext, so edits to Areas do not show up
        /// here until the next call.
        /// </summary>
        public IReadOnlyCollection<IChartArea> VisibleAreas { get; private set; } = new List<IChartArea>();

        private readonly SynchronizedObservableCollection<IChartPoint> _points = new SynchronizedObservableCollection<IChartPoint>();
        public IList<IChartPoint> Points
        {
            get => _points;
            set => _points.Reset(value);
        }
        public IReadOnlyCollection<IChartPoint> VisiblePoints { get; private set; } = new List<IChartPoint>();

        private readonly SynchronizedObservableCollection<IChartPath> _paths = new SynchronizedObservableCollection<IChartPath>();
        public IList<IChartPath> Paths
        {
            get => _paths;
            set => _paths.Reset(value);
        }
        public IReadOnlyCollection<IChartPath> VisiblePaths { get; private set; } = new List<IChartPath>();

        public void SetVisibleContext(IChartDrawingContext drawingContext)
        {
            // An area is kept only when both its time span and its value span overlap the view.
            // Infinite value bounds from the time-only constructor always pass the two-value
            // IsInView check.
            VisibleAreas = new ReadOnlyCollection<IChartArea>(Areas.Where(area => drawingContext.IsInView(area.From, area.To) && drawingContext.IsInView(area.Min, area.Max)).ToList());
            VisiblePoints = new ReadOnlyCollection<IChartPoint>(Points.Where(point => drawingContext.IsInView(point.Position) && drawingContext.IsInView(point.Value)).ToList());
            // Each path must filter its own points first, because the VisiblePaths filter below
            // reads the path's VisiblePoints.
            Paths.ForEach(path => path.SetVisibleContext(drawingContext));
            VisiblePaths = new ReadOnlyCollection<IChartPath>(Paths.Where(path => path.VisiblePoints.Any()).ToList());
        }

        /// <summary>
        /// Returns the earliest time among points, path values and bounded area starts. A source
        /// with no entries contributes DateTime.MaxValue, so with no data at all the result is
        /// DateTime.MaxValue.
        /// </summary>
        public DateTime GetFirstDataTime()
        {
            var firstPointTime = Points.OrderBy(point => point.Position).FirstOrDefault();
            // Areas that start at DateTime.MinValue are open-ended and would otherwise pin the
            // start to that sentinel.
            var firstAreaTime = Areas.Where(area => DateTime.MinValue != area.From).OrderBy(area => area.From).FirstOrDefault();
            var firstLinePointTime = Paths.SelectMany(path => path.Values).OrderBy(pathPointKey => pathPointKey.Position).FirstOrDefault();
            return new[]
                {
                    firstAreaTime?.From ?? DateTime.MaxValue,
                    firstPointTime?.Position ?? DateTime.MaxValue,
                    firstLinePointTime?.Position ?? DateTime.MaxValue,
                }.Min();
        }
        /// <summary>
        /// Mirrors GetFirstDataTime. Areas ending at DateTime.MaxValue are skipped, and when there
        /// is no data the result is DateTime.MinValue.
        /// </summary>
        public DateTime GetLastDataTime()
        {
            var lastPointTime = Points.OrderByDescending(point => point.Position).FirstOrDefault();
            var lastAreaTime = Areas.Where(area => DateTime.MaxValue != area.To).OrderByDescending(area => area.To).FirstOrDefault();
            var lastLinePointTime = Paths.SelectMany(path => path.Values).OrderByDescending(pathPointKey => pathPointKey.Position).FirstOrDefault();
            return new[]
            {
                lastAreaTime?.To ?? DateTime.MinValue,
                lastPointTime?.Position ?? DateTime.MinValue,
                lastLinePointTime?.Position ?? DateTime.MinValue,
            }.Max();
        }
        /// <summary>
        /// Infinite area maxima are skipped, so points at 5, an area at 8 and a time-only area give
        /// 8. When there is no data the result is double.MinValue.
        /// </summary>
        public double GetMaxDataValue()
        {
            var maxPointValue = Points.OrderByDescending(point => point.Value).FirstOrDefault();
            var maxAreaValue = Areas.Where(area => !double.IsInfinity(area.Max)).OrderByDescending(point => point.Max).FirstOrDefault();
            var maxLinePointValue = Paths.SelectMany(path => path.Values).OrderByDescending(pathPointKey => pathPointKey.Value).FirstOrDefault();
            return new[]
            {
                maxPointValue?.Value ?? double.MinValue,
                maxAreaValue?.Max ?? double.MinValue,
                maxLinePointValue?.Value ?? double.MinValue,
            }.Max();
        }
        /// <summary>
        /// Same scan as GetMaxDataValue, but for minima. Infinite area minima are ignored, and when
        /// there is no data the result is double.MaxValue.
        /// </summary>
        public double GetMinDataValue()
        {
            var minPointValue = Points.OrderBy(point => point.Value).FirstOrDefault();
            var minAreaValue = Areas.Where(area => !double.IsInfinity(area.Min)).OrderBy(point => point.Min).FirstOrDefault();
            var minLinePointValue = Paths.SelectMany(path => path.Values).OrderBy(pathPointKey => pathPointKey.Value).FirstOrDefault();
            return new[]
            {
                minPointValue?.Value ?? double.MaxValue,
                minAreaValue?.Min ?? double.MaxValue,
                minLinePointValue?.Value ?? double.MaxValue,
            }.Min();
        }
    }
}
