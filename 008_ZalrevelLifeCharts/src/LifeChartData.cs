/*
 * Keeps a chart's areas, points and paths in synchronized observable collections. It derives from
 * them the subset inside the current view and the time and value extents of all data. The Visible*
 * snapshots are empty lists until SetVisibleContext first runs. The extent methods merge all three
 * sources, and each source contributes a sentinel when it has nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zalrevel.Helpers.ThreadSafe;
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms.Internals;

namespace Zalrevel.Life.Charts
{
    public class LifeChartData : ILifeChartData
    {
        /// <summary>
        /// Assigning Areas refills this same collection through Reset rather than replacing it, so
        /// the getter always returns one instance. Points and Paths follow the same rule.
        /// </summary>
        private readonly SynchronizedObservableCollection<ILifeChartArea> _areas = new SynchronizedObservableCollection<ILifeChartArea>();
        public IList<ILifeChartArea> Areas
        {
            get => _areas;
            set => _areas.Reset(value);
        }

        public IReadOnlyCollection<ILifeChartArea> VisibleAreas { get; private set; } = new List<ILifeChartArea>();
        
        private readonly SynchronizedObservableCollection<ILifeChartPoint> _points = new SynchronizedObservableCollection<ILifeChartPoint>();
        public IList<ILifeChartPoint> Points
        {
            get => _points;
            set => _points.Reset(value);
        }

        public IReadOnlyCollection<ILifeChartPoint> VisiblePoints { get; private set; } = new List<ILifeChartPoint>();
        
        private readonly SynchronizedObservableCollection<ILifeChartPath> _paths = new SynchronizedObservableCollection<ILifeChartPath>();
        public IList<ILifeChartPath> Paths
        {
            get => _paths;
            set => _paths.Reset(value);
        }

        public IReadOnlyCollection<ILifeChartPath> VisiblePaths { get; private set; } = new List<ILifeChartPath>();

        /// <summary>
        /// An area is visible only if both its time span and its value span are in view, and a
        /// point needs both its position and its value in view. Each result is a new read-only
        /// snapshot, so later edits show only after this runs again.
        /// </summary>
        public void SetVisibleContext(IChartDrawingContext drawingContext)
        {
            VisibleAreas = new ReadOnlyCollection<ILifeChartArea>(Areas.Where(area => drawingContext.IsInView(area.From, area.To) && drawingContext.IsInView(area.Min, area.Max)).ToList());
            VisiblePoints = new ReadOnlyCollection<ILifeChartPoint>(Points.Where(point => drawingContext.IsInView(point.Position) && drawingContext.IsInView(point.Value)).ToList());
            // Each path filters its own points first. This must happen before the VisiblePaths
            // filter below, which keeps only paths with at least one visible point.
            Paths.ForEach(path =>
            {
                path.SetVisibleContext(drawingContext);
            });
            VisiblePaths = new ReadOnlyCollection<ILifeChartPath>(Paths.Where(path => path.VisiblePoints.Any()).ToList());
        }

        public DateTime GetFirstDataTime()
        {
            var firstPoint = Points.OrderBy(point => point.Position).FirstOrDefault();
            // Areas starting at DateTime.MinValue are skipped. Example: a point at 10:00, an area
            // from 09:00 and no paths give 09:00, 10:00 and MaxValue, so the result is 09:00. With
            // no data at all it returns DateTime.MaxValue.
            var firstFilledArea = Areas.Where(area => DateTime.MinValue != area.From).OrderBy(area => area.From).FirstOrDefault();
            var firstPathPoint = Paths.SelectMany(path => path.Values).OrderBy(pathPointKey => pathPointKey.Position).FirstOrDefault();

            return new[]
            {
                firstFilledArea?.From ?? DateTime.MaxValue,
                firstPoint?.Position ?? DateTime.MaxValue,
                firstPathPoint?.Position ?? DateTime.MaxValue
            }.Min();
        }

        /// <summary>
        /// Mirror of GetFirstDataTime: areas ending at DateTime.MaxValue are skipped, and with no
        /// data the result is DateTime.MinValue.
        /// </summary>
        public DateTime GetLastDataTime()
        {
            var lastPoint = Points.OrderByDescending(point => point.Position).FirstOrDefault();
            var lastFilledArea = Areas.Where(area => DateTime.MaxValue != area.To).OrderByDescending(area => area.To).FirstOrDefault();
            var lastPathPoint = Paths.SelectMany(path => path.Values).OrderByDescending(pathPointKey => pathPointKey.Position).FirstOrDefault();

            return new[]
            {   
                lastFilledArea?.To ?? DateTime.MinValue,
                lastPoint?.Position ?? DateTime.MinValue,
                lastPathPoint?.Position ?? DateTime.MinValue
            }.Max();
        }

        public double GetMaxDataValue()
        {
            var maxPointValue = Points.OrderByDescending(point => point.Value).FirstOrDefault();
            // Areas with an infinite Max are left out. Empty sources fall back to double.MinValue,
            // which is the result when nothing exists.
            var maxEnclosingAreaValue = Areas.Where(area => !double.IsInfinity(area.Max)).OrderByDescending(point => point.Max).FirstOrDefault();
            var maxPathValue = Paths.SelectMany(path => path.Values).OrderByDescending(pathPointKey => pathPointKey.Value).FirstOrDefault();

            return new[]
            {   
                maxPointValue?.Value ?? double.MinValue,
                maxEnclosingAreaValue?.Max ?? double.MinValue,
                maxPathValue?.Value ?? double.MinValue,
            }.Max();
        }

        /// <summary>
        /// Same scheme reversed: infinite Min bounds are skipped and empty data yields
        /// double.MaxValue.
        /// </summary>
        public double GetMinDataValue()
        {
            var minPointValue = Points.OrderBy(point => point.Value).FirstOrDefault();
            var minEnclosingAreaValue = Areas.Where(area => !double.IsInfinity(area.Min)).OrderBy(point => point.Min).FirstOrDefault();
            var minPathValue = Paths.SelectMany(path => path.Values).OrderBy(pathPointKey => pathPointKey.Value).FirstOrDefault();

            return new[]
            {   
                minPointValue?.Value ?? double.MaxValue,
                minEnclosingAreaValue?.Min ?? double.MaxValue,
                minPathValue?.Value ?? double.MaxValue,
            }.Min();
        }
    }
}
