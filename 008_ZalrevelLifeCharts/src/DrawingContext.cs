using System;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Zalrevel.Life.Charts
{
	/// <summary>
	/// Captures, when a paint starts, the surface and the synchronisation context's time window,
	/// which spans the drawing width from From at x = 0 to To at x = Width.
	/// </summary>
	public abstract class DrawingContext : IDrawingContext
	{
		protected DrawingContext(ICanvasSynchronisationContext canvasSynchronisationContext, SKPaintSurfaceEventArgs e)
		{
			Canvas = e.Surface.Canvas;
			DrawingRect = new SKRect(0, 0, e.Info.Width, e.Info.Height);
			From = canvasSynchronisationContext.From;
			To = canvasSynchronisationContext.To;
		}

		public SKCanvas Canvas { get; }
		public SKRect DrawingRect { get; }
		public DateTime From { get; }
		public DateTime To { get; }

		public float MapValueToPosition(DateTime value)
		{
			return (float)(GetRelativePosition(value) * DrawingRect.Width);
		}

		/// <summary>
		/// Times outside the window are pinned to the nearest edge.
		/// </summary>
		public float MapValueToCapPosition(DateTime value)
		{
			return (float)(Math.Clamp(GetRelativePosition(value), 0, 1) * DrawingRect.Width);
		}

		/// <summary>
		/// Times outside the window give NaN.
		/// </summary>
		public float MapValueToVisiblePosition(DateTime value)
		{
			return IsInView(value) ? MapValueToPosition(value) : float.NaN;
		}

		public bool IsInView(DateTime value)
		{
			return value >= From && value <= To;
		}

		/// <summary>
		/// A span is out of view only when both ends lie beyond the window on the same side.
		/// </summary>
		public bool IsInView(DateTime from, DateTime to)
		{
			return !(from > To && to > To) && !(from < From && to < From);
		}

		private double GetRelativePosition(DateTime value)
		{
			return (double)(value - From).Ticks / (To - From).Ticks;
		}
	}
}
