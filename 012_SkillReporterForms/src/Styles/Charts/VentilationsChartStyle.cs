/*
 * Draws a ventilation chart with SkiaSharp. Each point becomes a rounded bar whose height is its
 * Value as a percentage of the drawing height. A good bar is filled green; any other bar is white
 * with an orange border and diagonal orange stripes. After the base chart is rendered, a mask band
 * is drawn on top: two gray horizontal lines at the lower and upper mask percentages, thick green
 * vertical lines joining them at both edges, and a Cerulean axis line along the bottom. The bar
 * width is either 25 or 2, depending on IsFullVisible and the page width.
 */
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Forms.Controls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace SkillReporter.Forms.Styles.Charts
{
    public class VentilationsChartStyle : XamlChartStyle, IMaskChartStyle
    {
        public static readonly BindableProperty UpperMaskYValueProperty = BindableProperty.Create(
            nameof(UpperMaskYValue), typeof(float), typeof(VentilationsChartStyle), 0f, BindingMode.OneWay,
            propertyChanged: OnUpperMaskYValueChanged);

        public static readonly BindableProperty LowerMaskYValueProperty = BindableProperty.Create(
            nameof(LowerMaskYValue), typeof(float), typeof(VentilationsChartStyle), 0f, BindingMode.OneWay,
            propertyChanged: OnLowerMaskYValueChanged);

        public static readonly BindableProperty IsFullVisibleProperty = BindableProperty.Create(
            nameof(IsFullVisible), typeof(bool), typeof(VentilationsChartStyle), null, BindingMode.OneWay);

        /// <summary>
        /// Mask params
        /// </summary>
        private const float MaskLineWidth = 1f;

        private const float MaskSideLineWidth = 4f;

        /// <summary>
        /// Strips params
        /// </summary>
        private const float VentilationBarMaxWidth = 25f;

        private const float VentilationBarMinWidth = 2f;
        private const float StripeWidth = 3f;
        private const float BorderWidth = 4f;
        private const float BarCornerRadius = 5f;

        /// <summary>
        /// Chart params
        /// </summary>
        private const float BottomLineWidth = 5f;

        public float UpperMaskYValue
        {
            get => (float)GetValue(UpperMaskYValueProperty);
            set => SetValue(UpperMaskYValueProperty, value);
        }

        public float LowerMaskYValue
        {
            get => (float)GetValue(LowerMaskYValueProperty);
            set => SetValue(LowerMaskYValueProperty, value);
        }

        public bool IsFullVisible
        {
            get => (bool)GetValue(IsFullVisibleProperty);
            set => SetValue(IsFullVisibleProperty, value);
        }

        public VentilationsChartStyle()
        {
            Initialize();
        }

        /// <summary>
        /// The mask is drawn after the base render, so its lines lie on top of whatever the base
        /// draws.
        /// </summary>
        protected override void DefaultChartRenderer(IChartDrawingContext drawingContext)
        {
            base.DefaultChartRenderer(drawingContext);

            DrawMask(drawingContext);
        }

        protected override void DefaultChartPointRenderer(IChartDrawingContext drawingContext,
            IChartPoint point)
        {
            // Every point reaching this renderer must be a VentilationPointModel; any other point
            // type throws InvalidCastException.
            var ventilationPoint = (VentilationPointModel)point;

            var barWidth = GetBarWidth(drawingContext);

            // The bar is centred on the mapped position, with half its width on each side.
            float barStartX = drawingContext.MapValueToCapPosition(ventilationPoint.Position) -
                              barWidth / 2;
            float barEndX = drawingContext.MapValueToCapPosition(ventilationPoint.Position) +
                            barWidth / 2;

            // Value is read as a percentage from 0 to 100, and Y grows downward, so the top edge
            // is the height minus that share. For example, with a height of 200 and a Value of 75,
            // barStartY is 200 - 150 = 50.
            float barStartY =
                (float)((drawingContext.DrawingRect.Height -
                         ventilationPoint.Value / 100 * drawingContext.DrawingRect.Height));

            // Every bar reaches down to the bottom of the drawing rectangle.
            float barEndY =  drawingContext.DrawingRect.Height;

            var rect = new SKRoundRect(new SKRect(barStartX, barStartY, barEndX, barEndY), BarCornerRadius);

            using var barPaint = new SKPaint();

            // Good bars are a single solid fill, so they return early and skip the clip and stripe
            // drawing.
            if (ventilationPoint.IsGood)
            {
                using var goodPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = StyleHelper.GetColor("Green").ToSKColor()
                };

                drawingContext.Canvas.DrawRoundRect(rect, goodPaint);
                return;
            }

            using var markupPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Color.White.ToSKColor()
            };

            using var borderOrangePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("Orange").ToSKColor(),
                StrokeWidth = BorderWidth
            };

            using var stripesPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("Orange").ToSKColor(),
                StrokeWidth = StripeWidth
            };

            // has to be saved, otherwise the clip applies to the whole canvas and drawings after the mask are cut
            drawingContext.Canvas.Save();

            // Intersecting the clip with the bar keeps the stripes inside its rounded shape.
            // Because the stroke is centred on the edge, only the inner half of the border stays
            // visible.
            drawingContext.Canvas.ClipRoundRect(rect, SKClipOperation.Intersect, true);

            drawingContext.Canvas.DrawRoundRect(rect, markupPaint);
            drawingContext.Canvas.DrawRoundRect(rect, borderOrangePaint);

            // Each stripe runs from the right edge at i down to the left edge at i plus the bar
            // width, which gives a 45-degree line. Starting 100 above the bar's top means the
            // first lines already cross the top-left corner, so the top of the bar is striped too.
            float stripeStartY =  barStartY - 100;

            // Stripes are spaced 10 units apart and stop at the bar's bottom.
            for (float i = stripeStartY; i < barEndY; i += 10)
            {
                drawingContext.Canvas.DrawLine(new SKPoint(barEndX, i),
                    new SKPoint(barStartX, i + (barEndX - barStartX)), stripesPaint);
            }

            // Pops the clip pushed by Save, so the next points and the mask are drawn unclipped.
            drawingContext.Canvas.Restore();
        }

        private static void OnLowerMaskYValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ventilationsChartStyle = (VentilationsChartStyle)bindable;

            ventilationsChartStyle.LowerMaskYValue = (float)newValue;
        }

        private static void OnUpperMaskYValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ventilationsChartStyle = (VentilationsChartStyle)bindable;

            ventilationsChartStyle.UpperMaskYValue = (float)newValue;
        }

        /// <summary>
        /// Only point rendering is enabled, so each value is drawn through
        /// DefaultChartPointRenderer as a bar, with no path or area.
        /// </summary>
        private void Initialize()
        {
            IsPointsVisible = true;
            IsAreasVisible = false;
            IsPathVisible = false;
            IsPathPointsVisible = false;
            IsPathLineVisible = false;
        }

        private void DrawMask(IChartDrawingContext drawingContext)
        {
            float drawingRectHeight = drawingContext.DrawingRect.Height;
            float chartWidth = drawingContext.DrawingRect.Width;

            // The mask values are percentages measured from the bottom. Passing 100 minus each
            // value to the helper turns them into positions measured from the top, which is the
            // canvas Y direction.
            float lowerMaskLineRelativeValue =
                MathHelper.GetAbsoluteValueFromPercentage(0, drawingRectHeight, 100 - LowerMaskYValue);
            float upperMaskLineRelativeValue =
                MathHelper.GetAbsoluteValueFromPercentage(0, drawingRectHeight, 100 - UpperMaskYValue);

            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("DustyGray").ToSKColor(),
                StrokeWidth = MaskLineWidth
            })
            {
                // drawing of horizontal lines
                drawingContext.Canvas.DrawLine(new SKPoint(0, lowerMaskLineRelativeValue),
                    new SKPoint(chartWidth, lowerMaskLineRelativeValue), paint);
                drawingContext.Canvas.DrawLine(new SKPoint(0, upperMaskLineRelativeValue),
                    new SKPoint(chartWidth, upperMaskLineRelativeValue), paint);
            }

            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("Green").ToSKColor(),
                StrokeWidth = MaskSideLineWidth
            })
            {
                // drawing of vertical lines
                drawingContext.Canvas.DrawLine(new SKPoint(0, lowerMaskLineRelativeValue),
                    new SKPoint(0, upperMaskLineRelativeValue), paint);
                drawingContext.Canvas.DrawLine(new SKPoint(chartWidth, lowerMaskLineRelativeValue),
                    new SKPoint(chartWidth, upperMaskLineRelativeValue), paint);
            }

            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("Cerulean").ToSKColor(),
                StrokeWidth = BottomLineWidth
            })
            {
                // drawing of Absisa
                drawingContext.Canvas.DrawLine(new SKPoint(0, drawingRectHeight),
                    new SKPoint(drawingContext.DrawingRect.Width, drawingRectHeight), paint);
            }
        }

        /// <summary>
        /// The wide 25 width is used only when IsFullVisible is false and the drawing rectangle is
        /// at least half the page width; otherwise the width is 2. For example, with a page width
        /// of 400, a 300-wide rectangle gives 25 and a 150-wide one gives 2. This requires
        /// Application.Current.MainPage to be set.
        /// </summary>
        private float GetBarWidth(IChartDrawingContext drawingContext)
            => !IsFullVisible && !(Application.Current.MainPage.Width / 2 > drawingContext.DrawingRect.Width) ? VentilationBarMaxWidth : VentilationBarMinWidth;
    }
}
