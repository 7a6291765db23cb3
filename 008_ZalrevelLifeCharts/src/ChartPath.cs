/*
 * Stores chart points keyed by each point's Position and works out which of them to draw for a
 * drawing context. The point-based Add, Contains and Remove use that key, so two points with the
 * same Position share one key. VisiblePoints starts empty and changes only in SetVisibleContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Helpers.Logging.TimeTracking;
using Zalrevel.Helpers.ThreadSafe;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts
{
	public class ChartPath : SynchronizedSortedList<DateTime, IChartPoint>, IChartPath
	{
		public ChartPath()
		{
			this.VisiblePoints = new List<IChartPoint>().ToList().AsReadOnly();
		}

		public void Add(IChartPoint value)
		{
			this.Add(value.Position, value);
		}

		public bool Contains(IChartPoint item)
		{
			return this.ContainsKey(item.Position);
		}

		public bool Remove(IChartPoint key)
		{
			return this.Remove(key.Position);
		}

		public IReadOnlyCollection<IChartPoint> VisiblePoints { get; private set; }
		public void SetVisibleContext(IChartDrawingContext drawingContext)
		{
			using var _ = this.TimeTracker();

			var visiblePoints = new List<IChartPoint>();
			visiblePoints.AddRange(Values.Where(v => drawingContext.IsInView(v.Position)));

			// && binds tighter than ||, so the nearest outside points are added when some point is
			// in view or when the window lies between two points. With keys 1,3,5,7, a window of
			// 4..6 gives [3,5,7], 3.5..4.5 gives [3,5], and 8..9 gives nothing.
			if ((visiblePoints.Any() || this.Any(p => p.Key < drawingContext.From) && this.Any(p => p.Key > drawingContext.To)))
			{
				if ((this.Any(p => p.Key < drawingContext.From)))
				{
					visiblePoints.Insert(0, this.Last(p => p.Key < drawingContext.From).Value);
				}

				if ((this.Any(p => p.Key > drawingContext.To)))
				{
					visiblePoints.Add(this.First(p => p.Key > drawingContext.To).Value);
				}
			}

			VisiblePoints = visiblePoints.ToList()
				.AsReadOnly();
		}
	}
}
