/*
 * Draws a dashed horizontal reference line at the level given by GoodReleaseValue, on top of
 * whatever the base style draws as its mask. The line's paint is built once in the constructor and
 * disposed after the base cleanup.
 */
using Zalrevel.Helpers;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
    public class CompressionsChartStyle : LifeChartStyle
    {
        public static readonly BindableProperty GoodReleaseValueProperty = BindableProperty.Create(
            nameof(GoodReleaseValue),
            typeof(float),
            typeof(CompressionsChartStyle),
            0.0f,
            BindingMode.TwoWay);
        public float GoodReleaseValue
        {
            get => this.GetValue<float>(GoodReleaseValueProperty);
            set => SetValue(GoodReleaseValueProperty, value);
        }
        public SKPaint GoodReleaseLinePaint { get; }

        public CompressionsChartStyle()
            : base()
        {
            // Color is read from BottomLineColor only once, here, so later changes to
            // BottomLineColor do not reach this paint.
            GoodReleaseLinePaint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = BottomLineColor.ToSKColor(),
                StrokeWidth = 1f,
                PathEffect = _dashedEffect
            };
        }

        public override void DrawMask(IChartDrawingContext drawingContext)
        {
            base.DrawMask(drawingContext);

            // A value of zero or below hides the line, and zero is the property's default.
            if (GoodReleaseValue > 0.0f)
            {
                // The base helper turns the value into a relative height. That height is scaled by
                // the drawing height and then passed through GetInvertedSafe with IsChartInverted.
                // For example, relative 0.25 on a 200-pixel-high rect gives 50 before inversion.
                var value = GetTrendSafeRelativeValueForPoint(GoodReleaseValue, drawingContext);
                var y = (drawingContext.DrawingRect.Height * value).GetInvertedSafe(IsChartInverted, drawingContext.DrawingRect.Height);

                drawingContext.Canvas.DrawLine(
                    new SKPoint(0, y),
                    new SKPoint(drawingContext.DrawingRect.Width, y),
                    GoodReleaseLinePaint);
            }
        }

        /// <summary>
        /// The paint is released after the base cleanup, and the null check covers a paint that was
        /// never created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            GoodReleaseLinePaint?.Dispose();
        }
    }
}
