/*
 * A Xamarin.Forms canvas control that paints an ILifeChartData through the delegates of an
 * ILifeChartStyle. Each paint builds a drawing context, has the data recompute its visible areas,
 * paths and points, then calls the chart renderer, then the area, path and point renderers in that
 * order. Later layers draw over earlier ones, and any renderer left null is skipped. MinValue and
 * MaxValue are bindable, with defaults taken from static settings.
 */
using Zalrevel.Helpers.Logging;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
	public class LifeChart : Canvas, ILifeChart
	{
		public static readonly BindableProperty ChartDataProperty = BindableProperty.Create(nameof(ChartData), typeof(ILifeChartData), typeof(LifeChart));
		public static readonly BindableProperty ChartStyleProperty = BindableProperty.Create(nameof(ChartStyle), typeof(ILifeChartStyle), typeof(LifeChart));
		public static double DefaultMinValue { get; set; } = 0;
		/// <summary>
		/// The static initializers run in textual order, so DefaultMinValue is already set here.
		/// Its value is copied into the property's default once, so changing DefaultMinValue later
		/// does not affect this default. The same holds for DefaultMaxValue below.
		/// </summary>
		public static readonly BindableProperty MinValueProperty = BindableProperty.Create(nameof(MinValue), typeof(double), typeof(LifeChart), DefaultMinValue);
		public static double DefaultMaxValue { get; set; } = 100;
		public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue), typeof(double), typeof(LifeChart), DefaultMaxValue);

		public LifeChart()
			: base()
		{
			this.ChartData = new LifeChartData();
			this.ChartStyle = new LifeChartStyle();
			this.MinimumHeightRequest = 100;

			this.HorizontalOptions = LayoutOptions.Fill;
		}

		public ILifeChartData ChartData { get => (ILifeChartData)GetValue(ChartDataProperty); set => SetValue(ChartDataProperty, value); }
		public ILifeChartStyle ChartStyle { get => (ILifeChartStyle)GetValue(ChartStyleProperty); set => SetValue(ChartStyleProperty, value); }

		public double MinValue { get => (double)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
		public double MaxValue { get => (double)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

		protected override void OnPaint(SKPaintSurfaceEventArgs e)
		{
			// With no data, the paint logs a warning and draws nothing at all, not even the chart
			// renderer's part.
			if (this.ChartData == null)
			{
				this.Warn("ChartData == null");
				return;
			}
			var drawingContext = new ChartDrawingContext(this, this.CanvasSynchronisationContext, e);
			// The visible sets are refreshed before the loops below read them, so each paint shows
			// the current data and window.
			ChartData.SetVisibleContext(drawingContext);

			// The chart-wide renderer runs first, so the areas, paths and points are painted on
			// top of it.
			ChartStyle.ChartRenderer?.Invoke(drawingContext);

			foreach (var lifeChartArea in ChartData.VisibleAreas)
			{
				ChartStyle.ChartAreaRenderer?.Invoke(drawingContext, lifeChartArea);
			}
			foreach (var lifeChartPath in ChartData.VisiblePaths)
			{
				ChartStyle.ChartPathRenderer?.Invoke(drawingContext, lifeChartPath);
			}
			foreach (var lifeChartPoint in ChartData.VisiblePoints)
			{
				ChartStyle.ChartPointRenderer?.Invoke(drawingContext, lifeChartPoint);
			}
		}
	}
}
