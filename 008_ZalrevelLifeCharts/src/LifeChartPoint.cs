/*
 * A chart point with a DateTime position, a double value, a separate unsigned timestamp and a
 * quality flag.
 */
using System;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts
{
	public class LifeChartPoint : ILifeChartPoint
	{
		public uint TimeStamp { get; set; }
		public DateTime Position { get; set; }
		public double Value { get; set; }
		public bool IsGood { get; set; }
	}
}
