/*
 * Counterpart of Axis for the life-axis data and style types. Each paint narrows the data to the
 * visible points and areas, then draws the areas, the axis itself and the points, in that order,
 * through the style's callbacks. The constructor installs a LifeAxisData and a LifeAxisStyle so a
 * new axis paints without setup.
 */
using Zalrevel.Helpers.Logging;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using LayoutOptions = Xamarin.Forms.LayoutOptions;

namespace Zalrevel.Life.Charts
{
	public class LifeAxis : Canvas, ILifeAxis, ILoggableObject
	{
		public static readonly BindableProperty AxisDataProperty = BindableProperty.Create("AxisData", typeof(ILifeAxisData), typeof(LifeAxis), null);
		public static readonly BindableProperty AxisStyleProperty = BindableProperty.Create("AxisStyle", typeof(ILifeAxisStyle), typeof(LifeAxis), null);

		public ILifeAxisData AxisData
		{
			get => this.GetValue<ILifeAxisData>(AxisDataProperty);
			set { SetValue(AxisDataProperty, value); }
		}

		public ILifeAxisStyle AxisStyle
		{
			get => this.GetValue<ILifeAxisStyle>(AxisStyleProperty);
			set { SetValue(AxisStyleProperty, value); }
		}

		protected sealed override void OnPaint(SKPaintSurfaceEventArgs e)
		{
			var axisDrawingContext = new AxisDrawingContext(this, CanvasSynchronisationContext, e);

			// SetVisibleContext must run before the loops so VisibleAreas and VisiblePoints match
			// this paint; null data falls back to empty arrays.
			AxisData?.SetVisibleContext(axisDrawingContext);

			foreach (var axisArea in AxisData?.VisibleAreas ?? new ILifeAxisArea[0])
			{
				AxisStyle.AxisAreaRenderer?.Invoke(axisDrawingContext, axisArea);
			}

			AxisStyle.AxisRenderer?.Invoke(axisDrawingContext);


			foreach (var axisPoint in AxisData?.VisiblePoints ?? new ILifeAxisPoint[0])
			{
				AxisStyle.AxisPointRenderer?.Invoke(axisDrawingContext, axisPoint);
			}
		}

		public LifeAxis() {
			AxisData = new LifeAxisData();
			AxisStyle = new LifeAxisStyle();

			HeightRequest = 30;
			HorizontalOptions = LayoutOptions.Fill;
		}
	}
}
