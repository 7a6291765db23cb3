/*
 * Internal store behind LifeAxis. By default it keeps points and areas in synchronized observable
 * collections, and on each paint it snapshots those the drawing context reports as in view. It
 * also finds the earliest and latest instants across the points and areas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zalrevel.Helpers.ThreadSafe;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts
{
	internal class LifeAxisData : ILifeAxisData
	{
		public IList<ILifeAxisPoint> Points { get; set; } = new SynchronizedObservableCollection<ILifeAxisPoint>();
		public IReadOnlyCollection<ILifeAxisPoint> VisiblePoints { get; private set; } = new List<ILifeAxisPoint>();

		public IList<ILifeAxisArea> Areas { get; set; } = new SynchronizedObservableCollection<ILifeAxisArea>();
		public IReadOnlyCollection<ILifeAxisArea> VisibleAreas { get; private set; } = new List<ILifeAxisArea>();

		public void SetVisibleContext(IAxisDrawingContext drawingContext)
		{
			// Replaces both visible sets with new read-only snapshots on every call, so they
			// reflect only the latest context.
			VisiblePoints = new ReadOnlyCollection<ILifeAxisPoint>(
				Points
					.Where(point => drawingContext.IsInView(point.Position))
					.ToSafeList());

			VisibleAreas = new ReadOnlyCollection<ILifeAxisArea>(
				Areas
					.Where(area => drawingContext.IsInView(area.From, area.To))
					.ToSafeList());
		}

		public DateTime GetFirstDataTime()
		{
			var firstPoint = Points.OrderBy(point => point.Position).FirstOrDefault();
			// Areas starting at DateTime.MinValue are not start candidates, and empty data returns
			// DateTime.MaxValue. For example, points at 08:00 and 11:00 plus an area from 09:00
			// give 08:00.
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
			// Symmetric to the above: areas ending at DateTime.MaxValue are ignored, and empty
			// data returns DateTime.MinValue.
			var lastArea = Areas.Where(area => DateTime.MaxValue != area.To).OrderByDescending(area => area.To).FirstOrDefault();
			return new[]
			{
				lastArea?.To ?? DateTime.MinValue,
				lastPoint?.Position ?? DateTime.MinValue,
			}.Max();
		}
	}
}
