/*
 * Drawing context handed to axis renderers. Both constructors ignore the axis argument and pass
 * only the synchronisation context and paint arguments to DrawingContext, so either axis type can
 * create one.
 */
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp.Views.Forms;

namespace Zalrevel.Life.Charts
{
	public class AxisDrawingContext : DrawingContext, IAxisDrawingContext
	{
		public AxisDrawingContext(IAxis axis, ICanvasSynchronisationContext canvasSynchronisationContext, SKPaintSurfaceEventArgs e) : base(canvasSynchronisationContext, e)
		{
		}
		public AxisDrawingContext(ILifeAxis axis, ICanvasSynchronisationContext canvasSynchronisationContext, SKPaintSurfaceEventArgs e) : base(canvasSynchronisationContext, e)
		{
		}
	}
}
