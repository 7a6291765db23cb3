/*
 * Draws a ventilation statistic row as a Grid whose SkiaSharp canvases are painted by the handlers
 * here, each sized from its surface's pixel dimensions. The low and high bars share
 * DrawStripedBar, which draws a clipped rounded outline plus diagonal hatching in gray or orange.
 * The good bar is a solid green rounded rectangle. Colors are looked up by name through
 * StyleHelper, and four two-way int bindable properties hold the counts for XAML bindings.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Presentation.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.StatisticControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RaceStatisticVentilationView : Grid
    {
        
        /// <summary>
        /// Each count property defaults to 0, and its getter casts the stored value straight to
        /// int.
        /// </summary>
        public static readonly BindableProperty LowVolumeValueProperty = BindableProperty.Create(
            nameof(LowVolumeValue),
            typeof(int),
            typeof(RaceStatisticVentilationView),
            0,
            BindingMode.TwoWay);

        public int LowVolumeValue
        {
            get => (int)GetValue(LowVolumeValueProperty);
            set => SetValue(LowVolumeValueProperty, value);
        }

        public static readonly BindableProperty GoodVolumeValueProperty = BindableProperty.Create(
            nameof(GoodVolumeValue),
            typeof(int),
            typeof(RaceStatisticVentilationView),
            0,
            BindingMode.TwoWay);

        public int GoodVolumeValue
        {
            get => (int)GetValue(GoodVolumeValueProperty);
            set => SetValue(GoodVolumeValueProperty, value);
        }

        public static readonly BindableProperty HighVolumeValueProperty = BindableProperty.Create(
            nameof(HighVolumeValue),
            typeof(int),
            typeof(RaceStatisticVentilationView),
            0,
            BindingMode.TwoWay);

        public int HighVolumeValue
        {
            get => (int)GetValue(HighVolumeValueProperty);
            set => SetValue(HighVolumeValueProperty, value);
        }

        public static readonly BindableProperty TotalVentilationsProperty = BindableProperty.Create(
            nameof(TotalVentilations),
            typeof(int),
            typeof(VentilationStatisticView),
            0,
            BindingMode.TwoWay);

        public int TotalVentilations
        {
            get => (int)GetValue(TotalVentilationsProperty);
            set => SetValue(TotalVentilationsProperty, value);
        }

        public RaceStatisticVentilationView() => InitializeComponent();

        private const int StrokeWidth = 3;
        /// <summary>
        /// NegativeBorder is the outline stroke width of the striped bars, and NegativeCornerRadius
        /// is their corner radius.
        /// </summary>
        private const int NegativeBorder = 5;
        private const int NegativeCornerRadius = 3;
        private const float HatchStrokeWidth = 3;
        private const int GoodCornerRadius = 2;
        /// <summary>
        /// e.Info reports the canvas size in pixels, so the bars fill the whole surface whatever
        /// the device density.
        /// </summary>
        private void LowBarPaintSurface(object sender, SKPaintSurfaceEventArgs e) => DrawStripedBar(e.Surface, e.Info.Height, e.Info.Width, StyleHelper.GetColor("Gray").ToSKColor());
        private void HighBarPaintSurface(object sender, SKPaintSurfaceEventArgs e) => DrawStripedBar(e.Surface, e.Info.Height, e.Info.Width, StyleHelper.GetColor("Orange").ToSKColor());
        
        private void GoodBarPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;

            using SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                StrokeWidth = HatchStrokeWidth,
                Color = StyleHelper.GetColor("Green").ToSKColor()
            };
            // Because the paint uses Fill style, its StrokeWidth has no effect and the rectangle
            // covers the full surface.
            canvas.DrawRoundRect(0, 0, e.Info.Width, e.Info.Height, GoodCornerRadius, GoodCornerRadius, paint);
        }   

        private void DrawStripedBar(SKSurface surface, float height, float width, SKColor color)
        {
            using SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = NegativeBorder,
                Color = color
            };

            // The clip is set before drawing, so half of the 5 px outline stroke, which is centred
            // on the edge, and any hatch line ends outside the rounded shape are cut off.
            SKRoundRect cornerClip = new SKRoundRect(SKRect.Create( 0, 0, width, height), NegativeCornerRadius);
            surface.Canvas.ClipRoundRect(cornerClip, SKClipOperation.Intersect, true);
            surface.Canvas.DrawRoundRect(cornerClip, paint);
                
            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = HatchStrokeWidth;
            // Hatch lines start every 10 px along the top edge, up to twice the height, and run
            // down-left at 45 degrees. For example, height 20 gives starts 0, 10, 20 and 30, and
            // the last line runs from (30,0) to (10,20).
            for( int x = 0; x < height * 2; x+=10)
            {
                surface.Canvas.DrawLine(new SKPoint(x, 0), new SKPoint(x - height, height), paint);
            }
        }   
    }
    
}
