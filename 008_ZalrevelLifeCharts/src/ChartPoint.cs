/*
 * A plain pair of a DateTime position and a double value, both settable after construction.
 */
using System;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts
{
	public class ChartPoint : IChartPoint
	{
		public ChartPoint(DateTime position, double value)
		{
			this.Position = position;
			this.Value = value;
		}
		public DateTime Position { get; set; }
		public double Value { get; set; }
	}
}
