using SkiaSharp;

namespace Zalrevel.Life.Charts
{
	internal static class CanvasExtensions
	{
		public static void DrawHorizontalLine(this SKCanvas canvas, float x0, float x1, float y, SKPaint paint)
		{
			canvas.DrawLine(x0, y, x1, y, paint);
		}

		/// <summary>
		/// Endpoints are passed through as given; swapping y0 and y1 draws the same line.
		/// </summary>
		public static void DrawVerticalLine(this SKCanvas canvas, float x, float y0, float y1, SKPaint paint)
		{
			canvas.DrawLine(x, y0, x, y1, paint);
		}
	}
}
