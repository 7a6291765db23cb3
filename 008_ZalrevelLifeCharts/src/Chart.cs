/*
 * Paints chart data with the renderer delegates of its style, in a fixed layer order: the whole
 * chart, then areas, paths and points, so later layers draw over earlier ones. The constructor
 * gives it empty data and an empty style, so it can paint before anything is bound. Every paint
 * builds a fresh drawing context from this chart, its current synchronisation context and the
 * paint event.
 */
using SkiaSharp.Views.Forms;
using Zalrevel.Helpers.Logging;
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
    public class Chart : Canvas, IChart
    {
        public Chart()
        {
            // Defaults keep OnPaint from finding null data or style on a freshly created chart.
            ChartData = new ChartData();
            ChartStyle = new EmptyChartStyle();

            // Fill stretches the chart across its parent horizontally, and the request asks the
            // layout for at least 100 units of height.
            MinimumHeightRequest = 100;
            HorizontalOptions = LayoutOptions.Fill;
        }

        #region ChartData
        public static readonly BindableProperty ChartDataProperty = BindableProperty.Create(nameof(ChartData), typeof(IChartData), typeof(Chart), null);
        public IChartData ChartData
        {
            get => GetValue<IChartData>(ChartDataProperty);
            set => SetValue(ChartDataProperty, value);
        }
        #endregion
        
        #region ChartStyle
        public static readonly BindableProperty ChartStyleProperty = BindableProperty.Create(nameof(ChartStyle), typeof(IChartStyle), typeof(Chart), null);
        public IChartStyle ChartStyle
        {
            get => GetValue<IChartStyle>(ChartStyleProperty);
            set => SetValue(ChartStyleProperty, value);
        }
        #endregion

        #region MinValue Stuff
        /// <summary>
        /// Like DefaultMaxValue, this is read only when MinValueProperty is created, so assigning
        /// it later does not change that property's default.
        /// </summary>
        public static double DefaultMinValue { get; set; } = 0;
        public static readonly BindableProperty MinValueProperty = BindableProperty.Create(nameof(MinValue), typeof(double), typeof(Chart), DefaultMinValue);
        public double MinValue
        {
            get => GetValue<double>(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }
        #endregion

        #region MaxValue Stuff
        public static double DefaultMaxValue { get; set; } = 100;
        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue), typeof(double), typeof(Chart), DefaultMaxValue);
        public double MaxValue
        {
            get => GetValue<double>(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }
        #endregion
        
        protected override void OnPaint(SKPaintSurfaceEventArgs e)
        {
            // When ChartData is bound to null, only a warning is logged and the surface keeps the
            // clear colour applied by OnPaintSurface.
            if (ChartData == null)
            {
                this.Warn($"{nameof(ChartData)} == null");
                return;
            }
            
            var chartDrawingContext = new ChartDrawingContext(this, CanvasSynchronisationContext, e);
            // The visible sets are refreshed before the loops below read them, so each paint shows
            // the current data and window.
            ChartData.SetVisibleContext(chartDrawingContext);
            // Each renderer delegate is optional; a null one is skipped through ?. and its layer
            // is simply not drawn.
            ChartStyle.ChartRenderer?.Invoke(chartDrawingContext);

            foreach (var chartArea in ChartData.VisibleAreas)
            {
                ChartStyle.ChartAreaRenderer?.Invoke(chartDrawingContext, chartArea);
            }
        
            foreach (var chartPath in ChartData.VisiblePaths)
            {
                ChartStyle.ChartPathRenderer?.Invoke(chartDrawingContext, chartPath);
            }
        
            foreach (var chartPoint in ChartData.VisiblePoints)
            {
                ChartStyle.ChartPointRenderer?.Invoke(chartDrawingContext, chartPoint);
            }
        }
    }
}
