/*
 * Draws an ambulance as three tinted SVG layers (body, symbol, emergency light) on a Skia canvas,
 * scaled to the current surface size. Each layer gets its own colour through a SrcIn blend filter,
 * so only the SVG's drawn pixels take that colour. The three colours are bindable properties that
 * share one change handler, which invalidates the canvas so OnPaintSurface repaints with the new
 * values.
 */
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using SkillReporter.Forms.Infrastructure.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmbulanceCarView : SKCanvasView
    {

        /// <summary>
        /// SVG names for the layers, drawn in this order: body first, then symbol, then light on
        /// top.
        /// </summary>
        private const string AmbulanceBodySvg = "ambulance_part1.svg";
        private const string AmbulanceSymbolSvg = "ambulance_part2.svg";
        private const string AmbulanceEmergencyLightSvg = "ambulance_emergency_light.svg";

        /// <summary>
        /// Defaults are a black body, a white symbol and a blue light; all three properties use
        /// OnColorChanged, so changing any one triggers a repaint.
        /// </summary>
        public static readonly BindableProperty BodyColorProperty = BindableProperty.Create("BodyColor", typeof(Color), typeof(AmbulanceCarView), Color.Black, BindingMode.OneWay, propertyChanged: OnColorChanged);
        public static readonly BindableProperty SymbolColorProperty = BindableProperty.Create("SymbolColor", typeof(Color), typeof(AmbulanceCarView), Color.White, BindingMode.OneWay, propertyChanged: OnColorChanged);
        public static readonly BindableProperty EmergencyLightColorProperty = BindableProperty.Create("EmergencyLightColor", typeof(Color), typeof(AmbulanceCarView), Color.Blue, BindingMode.OneWay, propertyChanged: OnColorChanged);

        public Color BodyColor
        {
            get { return (Color)GetValue(BodyColorProperty); }
            set { SetValue(BodyColorProperty, value); }
        }
        public Color SymbolColor
        {
            get { return (Color)GetValue(SymbolColorProperty); }
            set { SetValue(SymbolColorProperty, value); }
        }

        public Color EmergencyLightColor
        {
            get { return (Color)GetValue(EmergencyLightColorProperty); }
            set { SetValue(EmergencyLightColorProperty, value); }
        }

        public AmbulanceCarView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only invalidates here; the colours are read again inside OnPaintSurface on the next
        /// paint.
        /// </summary>
        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as AmbulanceCarView).mainCanvas.InvalidateSurface();
        }

        /// <summary>
        /// Paint the ambulance with the specific colors
        /// </summary>
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // The body SVG is loaded on every paint, because its CanvasSize is the base for
            // scaling all three layers.
            SKSvg body = SkiaHelper.LoadSvg(AmbulanceBodySvg);

            //We need to mult, because of the aspect ratio
            var multX = e.Info.Width / body.CanvasSize.Width;
            // Adds 12 units of room to the body's height, e.g. a 112 px tall surface with a 44
            // unit tall body gives multY = 112 / 56 = 2.
            var multY = e.Info.Height / (body.CanvasSize.Height + 12f);

            // Integer division, so a width of 201 gives centerX = 100.
            var centerX = e.Info.Width / 2;
            var centerY = e.Info.Height / 2;

            // Paint body
            using (SKPaint paintIcon = new SKPaint() { ColorFilter = SKColorFilter.CreateBlendMode(BodyColor.ToSKColor(), SKBlendMode.SrcIn) })
            {
                var marginTop = 10f * multY;
                // Centres the body horizontally by subtracting half its scaled width, and starts
                // it 10 scaled units from the top.
                e.Surface.Canvas.Image(body, centerX - ((body.CanvasSize.Width * multX) / 2f), marginTop, body.CanvasSize.Height * multY, (float)e.Info.Width, paintIcon);
            }

            using (SKPaint paintIcon = new SKPaint() { ColorFilter = SKColorFilter.CreateBlendMode(SymbolColor.ToSKColor(), SKBlendMode.SrcIn) })
            {
                var iconSize1 = 50f * multY;
                var margin1 = 5f * multY;

                // Draws the symbol as a square 50 scaled units wide, moved left of centre by two
                // thirds of its size and raised by margin1 from vertical centre.
                e.Surface.Canvas.Image(AmbulanceSymbolSvg, centerX - (iconSize1 / 1.5f), centerY - (iconSize1 / 2f) - margin1, iconSize1, iconSize1, paintIcon);
            }

            using (SKPaint paintIcon = new SKPaint() { ColorFilter = SKColorFilter.CreateBlendMode(EmergencyLightColor.ToSKColor(), SKBlendMode.SrcIn) })
            {
                var iconSize1 = 8f * multY;
                var lightWidth = 8f * multX;

                // The light starts at the horizontal centre and one scaled unit from the top.
                e.Surface.Canvas.Image(AmbulanceEmergencyLightSvg, centerX, multY, iconSize1, lightWidth, paintIcon);
            }
        }
    }
}
