/*
 * Draws a three-bar ventilation volume chart with SkiaSharp, exposing volume texts, bar heights
 * and a low-bar enabled flag as two-way bindable properties. OnSizeAllocated overwrites the bar
 * heights from the height it is given, so the default heights only hold until the first layout.
 * The low and high paint handlers share DrawStripedBar, which draws a rounded, bordered bar with
 * diagonal hatching. The good bar is drawn as a solid green rounded rectangle.
 */
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Presentation.Localization;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VentilationStatisticView : Grid
    {
        /// <summary>
        /// The string properties default to "0", built with ToString in the current culture.
        /// </summary>
        public static readonly BindableProperty
            VolumeFromProperty = BindableProperty.Create(nameof(VolumeFrom), typeof(string), typeof(VentilationStatisticView), 0.ToString(), BindingMode.TwoWay);

        public static readonly BindableProperty
            VolumeToProperty = BindableProperty.Create(nameof(VolumeTo), typeof(string), typeof(VentilationStatisticView), 0.ToString(), BindingMode.TwoWay);

        public static readonly BindableProperty
            LowVolumeValueProperty = BindableProperty.Create(nameof(LowVolumeValue), typeof(string), typeof(VentilationStatisticView), 0.ToString(), BindingMode.TwoWay);

        public static readonly BindableProperty
            GoodVolumeValueProperty = BindableProperty.Create(nameof(GoodVolumeValue), typeof(string), typeof(VentilationStatisticView), 0.ToString(), BindingMode.TwoWay);

        public static readonly BindableProperty
            HighVolumeValueProperty = BindableProperty.Create(nameof(HighVolumeValue), typeof(string), typeof(VentilationStatisticView), 0.ToString(), BindingMode.TwoWay);

        /// <summary>
        /// The bar heights default to the constants declared below; const values are fixed at
        /// compile time, so they can be read here before their declaration.
        /// </summary>
        public static readonly BindableProperty
            LowVolumeBarHeightProperty = BindableProperty.Create(nameof(LowVolumeBarHeight), typeof(int), typeof(VentilationStatisticView), DefaultLowVolumeBarHeight, BindingMode.TwoWay);

        public static readonly BindableProperty
            GoodVolumeBarHeightProperty = BindableProperty.Create(nameof(GoodVolumeBarHeight), typeof(int), typeof(VentilationStatisticView), DefaultGoodVolumeBarHeight, BindingMode.TwoWay);

        public static readonly BindableProperty
            HighVolumeBarHeightProperty = BindableProperty.Create(nameof(HighVolumeBarHeight), typeof(int), typeof(VentilationStatisticView), DefaultHighVolumeValueHeight, BindingMode.TwoWay);

        /// <summary>
        /// When false, the low bar is painted gray instead of orange; the other bars do not read
        /// this flag.
        /// </summary>
        public static readonly BindableProperty
            IsLowBarEnabledProperty = BindableProperty.Create(nameof(IsLowBarEnabled), typeof(bool), typeof(VentilationStatisticView), true, BindingMode.TwoWay);

		/// <summary>
		/// These defaults apply until OnSizeAllocated first runs and replaces them.
		/// </summary>
		private const int DefaultLowVolumeBarHeight = 55;
		private const int DefaultGoodVolumeBarHeight = 85;
		private const int DefaultHighVolumeValueHeight = 150;
		private const int StrokeWidth = 3;
		private const float HatchStrokeWidth = 3;
		private const int GoodCornerRadius = 2;
		private const int NegativeCornerRadius = 3;
        private const int NegativeBorder = 5;


        public VentilationStatisticView()
        {
            this.InitializeComponent();
        }

        public string VolumeFrom
        {
            get { return (string)GetValue(VolumeFromProperty); }
            set { SetValue(VolumeFromProperty, value); }
        }

        public string VolumeTo
        {
            get { return (string)GetValue(VolumeToProperty); }
            set { SetValue(VolumeToProperty, value); }
        }

        public string LowVolumeValue
        {
            get { return (string)GetValue(LowVolumeValueProperty); }
            set { SetValue(LowVolumeValueProperty, value); }
        }

        public string GoodVolumeValue
        {
            get { return (string)GetValue(GoodVolumeValueProperty); }
            set { SetValue(GoodVolumeValueProperty, value); }
        }

        public string HighVolumeValue
        {
            get { return (string)GetValue(HighVolumeValueProperty); }
            set { SetValue(HighVolumeValueProperty, value); }
        }

        public int LowVolumeBarHeight
        {
            get { return (int)GetValue(LowVolumeBarHeightProperty); }
            set { SetValue(LowVolumeBarHeightProperty, value); }
        }

        public int GoodVolumeBarHeight
        {
            get { return (int)GetValue(GoodVolumeBarHeightProperty); }
            set { SetValue(GoodVolumeBarHeightProperty, value); }
        }

        public int HighVolumeBarHeight
        {
            get { return (int)GetValue(HighVolumeBarHeightProperty); }
            set { SetValue(HighVolumeBarHeightProperty, value); }
        }

        public bool IsLowBarEnabled
        {
            get { return (bool)GetValue(IsLowBarEnabledProperty); }
            set { SetValue(IsLowBarEnabledProperty, value); }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
	        base.OnSizeAllocated(width, height);
            // Bar heights are fixed fractions of 62.5% of the view height, truncated to int. For
            // example, a height of 200 gives 125, so the bars are 31, 62 and 106 (from 106.25).
            LowVolumeBarHeight = (int)(height * 0.625 * 0.25);
            GoodVolumeBarHeight = (int)(height * 0.625 * 0.5);
            HighVolumeBarHeight = (int)(height * 0.625 * 0.85);
        }

        private void LowBarPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // The flag is read on each paint, so changing it only shows once the canvas repaints.
            var color = IsLowBarEnabled ? StyleHelper.GetColor("Orange").ToSKColor() : StyleHelper.GetColor("Light2Gray").ToSKColor();
            DrawStripedBar(e.Surface, e.Info.Height, e.Info.Width, color);
        }

        private void HighBarPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            DrawStripedBar(e.Surface, e.Info.Height, e.Info.Width, StyleHelper.GetColor("Orange").ToSKColor());
        }

        private void GoodBarPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;

            var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                StrokeWidth = HatchStrokeWidth,
                Color = StyleHelper.GetColor("Green").ToSKColor()
            };

            using (paint)
            {
	            // Sizes come from e.Info, the canvas size in pixels, rather than from the view's
	            // layout units.
	            canvas.DrawRoundRect(0, 0, e.Info.Width, e.Info.Height, GoodCornerRadius, GoodCornerRadius, paint);
            }
        }

        /// <summary>
        /// The parameters are height before width, the reverse of the order in SKRect.Create.
        /// </summary>
        private void DrawStripedBar(SKSurface surface, float height, float width, SKColor color) 
        {
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = NegativeBorder,
                Color = color
            };

            using (paint)
            {
                // The clip is set before any drawing, so the hatch lines and the outer half of the
                // border stroke are cut off at the rounded edge. With a width of 5, only about 2.5
                // pixels of border show inside.
                var cornerClip = new SKRoundRect(SKRect.Create(0, 0, width, height), NegativeCornerRadius);
                surface.Canvas.ClipRoundRect(cornerClip, SKClipOperation.Intersect, true);
                surface.Canvas.DrawRoundRect(cornerClip, paint);
                paint.Style = SKPaintStyle.Stroke;
                // The hatch lines use the thinner stroke, keeping the same paint and color as the
                // border.
                paint.StrokeWidth = HatchStrokeWidth;

                // Lines start every 10 pixels along the top edge, from x = 0 up to just under
                // twice the height. Each slants 45 degrees down to the left. For example, with
                // height 40 and i = 30, the line runs from (30,0) to (-10,40), and the part left
                // of x = 0 is clipped.
                for (var i = 0; i < height * 2; i += 10)
                {
                    surface.Canvas.DrawLine(new SKPoint(i, 0), new SKPoint(i - height, height), paint);
                }
            }
        }
    }
}
