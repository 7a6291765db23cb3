/*
 * Draws a circular score gauge on a SkiaSharp canvas named FlowFraction, declared in the companion
 * XAML, and exposes its settings as bindable properties. Setting Score invalidates that canvas,
 * and the paint handler then derives the ring radii from the surface size into shared fields
 * before handing off to PaintRadialProgress. That method draws a solid ring in PositiveColor when
 * the capped score reaches GoodScoreValue, or a hatched ring in NegativeColor otherwise. It then
 * covers the unscored arc with one-degree ticks in CommonColor. A tap handler forwards taps to
 * DisplayManikinInfoCommand.
 */
using System;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp.Views.Forms;
using System.Windows.Input;
using SkillReporter.Core.Models;
using SkillReporter.Core.Infrastructure.Helpers;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryScoreView : Grid
    {
        /// <summary>
        /// Only this property has a change callback, so only a new Score schedules a repaint;
        /// changed colors, widths or GoodScoreValue appear at the next paint raised for another
        /// reason.
        /// </summary>
        public static readonly BindableProperty ScoreProperty = BindableProperty.Create(
            "Score",
            typeof(int),
            typeof(SummaryScoreView),
            default(int),
            BindingMode.TwoWay,null,ScorePropertyChanged);

        /// <summary>
        /// Invalidating the surface makes SkiaSharp raise PaintSurface again, and
        /// FlowFractionCanvasViewPaintSurface rereads Score at that point.
        /// </summary>
        private static void ScorePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as SummaryScoreView).FlowFraction.InvalidateSurface();
        }

        public static readonly BindableProperty CircleDiameterProperty = BindableProperty.Create(
            "CircleDiameter",
            typeof(int),
            typeof(SummaryScoreView),
            160,
            BindingMode.TwoWay);

        public static readonly BindableProperty GoodScoreValueProperty = BindableProperty.Create(
            "GoodScoreValue",
            typeof(int),
            typeof(SummaryScoreView),
            80,
            BindingMode.TwoWay);

        public static readonly BindableProperty PositiveColorProperty = BindableProperty.Create(
            "PositiveColor",
            typeof(Xamarin.Forms.Color),
            typeof(SummaryScoreView),
            Xamarin.Forms.Color.Green,
            BindingMode.TwoWay);

        /// <summary>
        /// The default is read from Application.Current.Resources when the type is first
        /// initialized. A running Application with an "Orange" color resource must therefore exist
        /// before any SummaryScoreView is created, or the static initializer throws.
        /// </summary>
        public static readonly BindableProperty NegativeColorProperty = BindableProperty.Create(
            "NegativeColor",
            typeof(Xamarin.Forms.Color),
            typeof(SummaryScoreView),
            (Xamarin.Forms.Color)Application.Current.Resources["Orange"],
            BindingMode.TwoWay);

        /// <summary>
        /// Like NegativeColor, this default is computed once at type initialization and shared by
        /// every instance that leaves CommonColor unset.
        /// </summary>
        public static readonly BindableProperty CommonColorProperty = BindableProperty.Create(
            "CommonColor",
            typeof(Xamarin.Forms.Color),
            typeof(SummaryScoreView),
            StyleHelper.GetColor("DarkNeutrals"),
            BindingMode.TwoWay);

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
             "Title",
             typeof(string),
             typeof(SummaryScoreView),
             string.Empty,
             BindingMode.TwoWay);

        public static readonly BindableProperty DeviceInfoProperty = BindableProperty.Create(
            "DeviceInfo",
            typeof(DeviceInfo),
            typeof(SummaryScoreView),
            null,
            BindingMode.TwoWay);

        public static readonly BindableProperty DisplayManikinInfoCommandProperty = BindableProperty.Create(
            "DisplayManikinInfoCommand",
            typeof(ICommand),
            typeof(SummaryScoreView),
            null,
            BindingMode.TwoWay);

        public static readonly BindableProperty IsScoreVisibleProperty = BindableProperty.Create(
            "IsScoreVisible",
            typeof(bool),
            typeof(SummaryScoreView),
            true,
            BindingMode.TwoWay);

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(
            "StrokeWidth",
            typeof(int),
            typeof(SummaryScoreView),
            3,
            BindingMode.TwoWay);

        /// <summary>
        /// Ring thickness in pixels: minRadius is maxRadius minus this value.
        /// </summary>
        public static readonly BindableProperty CircleWidthProperty = BindableProperty.Create(
            "CircleWidth",
            typeof(int),
            typeof(SummaryScoreView),
            20,
            BindingMode.TwoWay);

        /// <summary>
        /// Gap in pixels between the ring's outer edge and the nearer side of the surface.
        /// </summary>
        public static readonly BindableProperty PaddingCircleProperty = BindableProperty.Create(
            "PaddingCircle",
            typeof(int),
            typeof(SummaryScoreView),
            5,
            BindingMode.TwoWay);

        /// <summary>
        /// Width of each hatch line in the below-threshold ring, passed to Create2DLine in
        /// DrawNegative.
        /// </summary>
        public static readonly BindableProperty HatchStrokeWidthProperty = BindableProperty.Create(
            "HatchStrokeWidth",
            typeof(float),
            typeof(SummaryScoreView),
            2.5f,
            BindingMode.TwoWay);

        /// <summary>
        /// Recomputed from the surface on every paint before the drawing helpers read them; radii
        /// are in pixels measured from the canvas centre.
        /// </summary>
        int minSize;

        float maxRadius, minRadius;

        public int Score
        {
            get => (int)GetValue(ScoreProperty);
            set => SetValue(ScoreProperty, value);
        }

        public int CircleDiameter
        {
            get => (int)GetValue(CircleDiameterProperty);
            set => SetValue(CircleDiameterProperty, value);
        }

        public int GoodScoreValue
        {
            get => (int)GetValue(GoodScoreValueProperty);
            set => SetValue(GoodScoreValueProperty, value);
        }

        public Xamarin.Forms.Color PositiveColor
        {
            get => (Xamarin.Forms.Color)GetValue(PositiveColorProperty);
            set => SetValue(PositiveColorProperty, value);
        }

        public Xamarin.Forms.Color NegativeColor
        {
            get => (Xamarin.Forms.Color)GetValue(NegativeColorProperty);
            set => SetValue(NegativeColorProperty, value);
        }

        public Xamarin.Forms.Color CommonColor
        {
            get => (Xamarin.Forms.Color)GetValue(CommonColorProperty);
            set => SetValue(CommonColorProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public DeviceInfo DeviceInfo
        {
            get => (DeviceInfo)GetValue(DeviceInfoProperty);
            set => SetValue(DeviceInfoProperty, value);
        }

        public ICommand DisplayManikinInfoCommand
        {
            get => (ICommand)GetValue(DisplayManikinInfoCommandProperty);
            set => SetValue(DisplayManikinInfoCommandProperty, value);
        }

        public bool IsScoreVisible
        {
            get => (bool)GetValue(IsScoreVisibleProperty);
            set => SetValue(IsScoreVisibleProperty, value);
        }

        public int StrokeWidth
        {
            get => (int)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public int CircleWidth
        {
            get => (int)GetValue(CircleWidthProperty);
            set => SetValue(CircleWidthProperty, value);
        }

        public int PaddingCircle
        {
            get => (int)GetValue(PaddingCircleProperty);
            set => SetValue(PaddingCircleProperty, value);
        }

        public float HatchStrokeWidth
        {
            get => (float)GetValue(HatchStrokeWidthProperty);
            set => SetValue(HatchStrokeWidthProperty, value);
        }

        /// <summary>
        /// InitializeComponent creates FlowFraction and attaches the paint and tap handlers
        /// referenced in the XAML.
        /// </summary>
        public SummaryScoreView()
        {
            InitializeComponent();
        }

        private void FlowFractionCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            var width = e.Info.Width;
            var height = e.Info.Height;
            // The gauge fits the shorter side. For example, a 320x200 surface with the defaults
            // gives minSize 200, maxRadius 100-5=95 and minRadius 100-5-20=75.
            this.minSize = Math.Min(width, height);
            // minSize / 2 is integer division, so an odd size loses half a pixel before the
            // padding is subtracted.
            this.maxRadius = this.minSize / 2 - PaddingCircle;
            this.minRadius = this.minSize / 2 - this.PaddingCircle - this.CircleWidth;
            this.PaintRadialProgress(Score, canvas, width, height);
        }

        private void PaintRadialProgress(int value, SKCanvas canvas, int width, int height)
        {
            // The canvas is cleared first so the previous score's ring and ticks do not show
            // through.
            canvas.Clear();

            // Scores above 100 are capped so the scored arc never exceeds a full turn.
            if (value > 100)
            {
                value = 100;
            }

            int cx = width / 2;
            int cy = height / 2;
            // Moving the origin to the centre lets every circle and tick be drawn around (0,0).
            canvas.Translate(cx, cy);

            // One paint object serves every step, and each helper sets the Style, StrokeWidth and
            // Color it needs; the using block disposes it.
            SKPaint strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                StrokeWidth = CircleWidth,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true,
            };
            using (strokePaint)
            {
                // Save and Restore undo the -45 degree rotation that DrawNegative applies, so the
                // ticks below start from an unrotated canvas.
                canvas.Save();
                if (value >= GoodScoreValue)
                {
                    this.DrawPositive(canvas, strokePaint);
                }
                else
                {
                    this.DrawNegative(canvas, strokePaint);
                }

                canvas.Restore();

                // Skia's y axis points down, so an unrotated tick from DrawLine points straight
                // down. Turning 180 degrees makes angle 0 the top, with positive angles running
                // clockwise.
                canvas.RotateDegrees(180);
                strokePaint.Style = SKPaintStyle.Stroke;
                strokePaint.StrokeWidth = StrokeWidth;
                strokePaint.Color = CommonColor.ToSKColor();
                // With score 75 and StrokeWidth 3, max is 270 and ticks are drawn at 273 through
                // 359, which is 87 ticks over the last quarter. At 100, max is 360 and the loop
                // starts at 363, so no ticks are drawn.
                var max = 3.6f * value;
                for (float i = max + StrokeWidth; i <= 359; i++)
                {
                    this.DrawLine(canvas, i, strokePaint);
                }

                // Boundary ticks: one at 359 at the top of the ring, white for a good score and
                // NegativeColor otherwise. Below the threshold, a second tick marks where the
                // unscored arc begins.
                if (value < 100)
                {
                    strokePaint.Color = value >= GoodScoreValue ? SKColors.White : NegativeColor.ToSKColor();
                    this.DrawLine(canvas, 359, strokePaint);

                    if (value < GoodScoreValue)
                    {
                        this.DrawLine(canvas, max + StrokeWidth, strokePaint);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one radial tick across the ring, from minRadius to maxRadius, at the given angle.
        /// Save and Restore keep the rotation local so the caller's 180 degree orientation holds
        /// for the next tick.
        /// </summary>
        private void DrawLine(SKCanvas canvas, float angle, SKPaint strokePaint)
        {
            canvas.Save();

            canvas.RotateDegrees(angle);
            canvas.DrawLine(0, this.minRadius, 0, this.maxRadius, strokePaint);
            canvas.Restore();
        }

        /// <summary>
        /// Fills the outer disc with a hatch composed from a dash effect and a 2D line effect. The
        /// line effect repeats lines HatchStrokeWidth wide every 8 units along the scaled axis, and
        /// the -45 rotation tilts them diagonally. An outer outline follows, then a white inner
        /// disc of minRadius erases the hatch from the centre, and finally an inner outline in
        /// NegativeColor is drawn.
        /// </summary>
        private void DrawNegative(SKCanvas canvas, SKPaint strokePaint)
        {
            SKPathEffect dash = SKPathEffect.CreateDash(new float[] { 5, 0 }, 0);
            SKPathEffect hatch = SKPathEffect.Create2DLine(this.HatchStrokeWidth, SKMatrix.CreateScale(1, 8));
            strokePaint.PathEffect = SKPathEffect.CreateCompose(dash, hatch);
            strokePaint.Color = NegativeColor.ToSKColor();
            canvas.RotateDegrees(-45);
            canvas.DrawCircle(0, 0, this.maxRadius, strokePaint);
            // The path effect must be cleared here, or the outer outline and the following circles
            // would also be hatched.
            strokePaint.PathEffect = null;
            strokePaint.Style = SKPaintStyle.Stroke;
            strokePaint.StrokeWidth = this.StrokeWidth;
            canvas.DrawCircle(0, 0, this.maxRadius, strokePaint);
            strokePaint.Style = SKPaintStyle.Fill;
            strokePaint.Color = SKColors.White;
            canvas.DrawCircle(0, 0, this.minRadius, strokePaint);
            strokePaint.Style = SKPaintStyle.Stroke;
            strokePaint.Color = SKColors.White;
            strokePaint.StrokeWidth = this.StrokeWidth;
            strokePaint.Color = NegativeColor.ToSKColor();
            canvas.DrawCircle(0, 0, this.minRadius, strokePaint);
        }

        /// <summary>
        /// Strokes and fills the outer circle in PositiveColor, then punches out a white disc of
        /// minRadius, leaving a solid ring CircleWidth thick.
        /// </summary>
        private void DrawPositive(SKCanvas canvas, SKPaint strokePaint)
        {
            strokePaint.Style = SKPaintStyle.StrokeAndFill;
            strokePaint.StrokeWidth = this.StrokeWidth;
            strokePaint.Color = PositiveColor.ToSKColor();
            canvas.DrawCircle(0, 0, this.maxRadius, strokePaint);
            strokePaint.Color = SKColors.White;
            strokePaint.Style = SKPaintStyle.Fill;
            strokePaint.StrokeWidth = 0;
            canvas.DrawCircle(0, 0, this.minRadius, strokePaint);
        }

        /// <summary>
        /// Passes null as the command parameter without consulting CanExecute; nothing happens when
        /// no command is bound.
        /// </summary>
        private void OnDisplayManikinInfoTapped(object sender, EventArgs e)
        {
            this.DisplayManikinInfoCommand?.Execute(null);
        }
    }
}
