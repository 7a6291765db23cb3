/*
 * Draws a time axis on a Skia canvas. On each paint it asks its data for the points and areas
 * currently in view and passes them to the style's renderer callbacks. Areas are drawn first, then
 * the axis itself, then the points, so later layers paint over earlier ones.
 */
using Zalrevel.Helpers.Logging;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
	public class Axis : Canvas, IAxis, ILoggableObject
	{
		public static readonly BindableProperty AxisDataProperty = BindableProperty.Create("AxisData", typeof(IAxisData), typeof(Axis), null);
		public static readonly BindableProperty AxisStyleProperty = BindableProperty.Create("AxisStyle", typeof(IAxisStyle), typeof(Axis), null);

		public IAxisData AxisData
		{
			get => this.GetValue<IAxisData>(AxisDataProperty);
			set { SetValue(AxisDataProperty, value); }
		}

		public IAxisStyle AxisStyle
		{
			get => this.GetValue<IAxisStyle>(AxisStyleProperty);
			set { SetValue(AxisStyleProperty, value); }
		}

		protected sealed override void OnPaint(SKPaintSurfaceEventArgs e)
		{
			var axisDrawingContext = new AxisDrawingContext(this, CanvasSynchronisationContext, e);

			// This must run before the loops so the visible sets match this paint; with no data
			// the loops get empty arrays and draw nothing.
			AxisData?.SetVisibleContext(axisDrawingContext);

			foreach (var axisArea in AxisData?.VisibleAreas ?? new IAxisArea[0])
			{
				AxisStyle.AxisAreaRenderer?.Invoke(axisDrawingContext, axisArea);
			}

			AxisStyle.AxisRenderer?.Invoke(axisDrawingContext);

			foreach (var axisPoint in AxisData?.VisiblePoints ?? new IAxisPoint[0])
			{
				AxisStyle.AxisPointRenderer?.Invoke(axisDrawingContext, axisPoint);
			}
		}

		public Axis() {
			// The defaults let a new axis paint without any setup.
			AxisData = new AxisData();
			AxisStyle = new EmptyAxisStyle();

			HeightRequest = 30;
			HorizontalOptions = LayoutOptions.Fill;
		}
	}
}
