/*
 * A time-keyed, synchronized collection of ILifeChartPoint values forming one chart path, with a
 * settable IsGood flag. Points are added, found and removed by their Position. SetVisibleContext
 * rebuilds VisiblePoints for a drawing context, which a renderer then reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Helpers.Logging.TimeTracking;
using Zalrevel.Helpers.ThreadSafe;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts
{
	public class LifeChartPath: SynchronizedSortedList<DateTime, ILifeChartPoint>, ILifeChartPath
	{
		public LifeChartPath()
		{
			this.VisiblePoints = new List<ILifeChartPoint>().ToList().AsReadOnly();
		}

		public bool IsGood { get; set; }

		public void Add(ILifeChartPoint value)
		{
			this.Add(value.Position, value);
		}

		public bool Contains(ILifeChartPoint item)
		{
			return this.ContainsKey(item.Position);
		}

		public bool Remove(ILifeChartPoint key)
		{
			return this.Remove(key.Position);
		}

		public IReadOnlyCollection<ILifeChartPoint> VisiblePoints { get; private set; }
		public void SetVisibleContext(IChartDrawingContext drawingContext)
		{
			using var _ = this.TimeTracker();

			var visiblePoints = new List<ILifeChartPoint>();
			visiblePoints.AddRange(Values.Where(v => drawingContext.IsInView(v.Position)));

			// Because && is evaluated before ||, the neighbouring points are added when some point
			// is visible, or when points exist on both sides of an empty window. For keys 2,4,6
			// and window 3..5, the result is [2,4,6]. For window 4.5..5.5, the result is [4,6].
			// For window 0..1, there is no point in view and none before, so the result is empty.
			// The neighbours let a line reach the window edges.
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
