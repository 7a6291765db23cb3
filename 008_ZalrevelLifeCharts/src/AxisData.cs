/*
 * Holds an axis's points and areas. On each paint it narrows them to what the drawing context
 * reports as in view, and it can find the earliest and latest instants across all the data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zalrevel.Helpers.ThreadSafe;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts
{
	public class AxisData : IAxisData
	{
		public IList<IAxisPoint> Points { get; set; } = new SynchronizedObservableCollection<IAxisPoint>();
		public IReadOnlyCollection<IAxisPoint> VisiblePoints { get; private set; } = new List<IAxisPoint>();

		public IList<IAxisArea> Areas { get; set; } = new SynchronizedObservableCollection<IAxisArea>();
		public IReadOnlyCollection<IAxisArea> VisibleAreas { get; private set; } = new List<IAxisArea>();

		public void SetVisibleContext(IAxisDrawingContext drawingContext)
		{
			// Each call builds new read-only snapshots and replaces the previous ones, so the
			// visible sets reflect only the last context passed in.
			VisiblePoints = new ReadOnlyCollection<IAxisPoint>(
				Points
					.Where(point => drawingContext.IsInView(point.Position))
					.ToSafeList());

			VisibleAreas = new ReadOnlyCollection<IAxisArea>(
				Areas
					.Where(area => drawingContext.IsInView(area.From, area.To))
					.ToSafeList());
		}

		public DateTime GetFirstDataTime()
		{
			var firstPoint = Points.OrderBy(point => point.Position).FirstOrDefault();
			// Areas whose From is DateTime.MinValue are skipped as start candidates. With no
			// points and no such areas, both candidates fall back to DateTime.MaxValue, which is
			// returned. For example, a point at 10:00 and an area from 09:00 give 09:00.
			var firstArea = Areas.Where(area => DateTime.MinValue != area.From).OrderBy(area => area.From).FirstOrDefault();
			return new[]
			{
				firstArea?.From ?? DateTime.MaxValue,
				firstPoint?.Position ?? DateTime.MaxValue,
			}.Min();
		}
		public DateTime GetLastDataTime()
		{
			var lastPoint = Points.OrderByDescending(point => point.Position).FirstOrDefault();
			// This mirrors the method above: areas ending at DateTime.MaxValue are skipped, and
			// empty data returns DateTime.MinValue.
			var lastArea = Areas.Where(area => DateTime.MaxValue != area.To).OrderByDescending(area => area.To).FirstOrDefault();
			return new[]
			{
				lastArea?.To ?? DateTime.MinValue,
				lastPoint?.Position ?? DateTime.MinValue,
			}.Max();
		}
	}
}
