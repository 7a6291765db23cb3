/*
 * EmptyAxisStyle leaves every renderer null, so an axis using it paints nothing;
 * HandPositionAxisStyle adds nothing to LifeAxisStyle.
 */
using System;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts {
	public class EmptyAxisStyle : IAxisStyle
	{
		public Action<IAxisDrawingContext> AxisRenderer { get; } = null;
		public Action<IAxisDrawingContext, IAxisArea> AxisAreaRenderer { get; } = null;
		public Action<IAxisDrawingContext, IAxisPoint> AxisPointRenderer { get; } = null;
	}
	public class HandPositionAxisStyle : LifeAxisStyle
	{
	}
}
