/*
 * Draws compression charts: a gray baseline, two mask lines joined by green side bars,
 * initial-assessment bars with duration labels, and a shock icon with a vertical line at each
 * point. The chart renderer lets the base class draw first and then overlays the mask. The area
 * renderer handles only InitialAssessmentAreaModel areas. The point renderer draws the shock icon
 * before the base point. LowerMaskYValue places the mask line and also sets the vertical centre of
 * bars and shock icons; UpperMaskYValue places only the upper mask line. The shock SVG is loaded
 * once in the constructor and reused for every point.
 */
using System;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Forms.Controls;
using SkillReporter.Forms.Infrastructure.Helpers;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace SkillReporter.Forms.Styles.Charts
{
    public class BaseCompressionChartStyle : XamlChartStyle, IMaskChartStyle
    {
        #region BindableProperties

        /// <summary>
        /// Percentage read by DrawMask as is; the area and shock code halve it to get their
        /// vertical centre line.
        /// </summary>
        public float LowerMaskYValue
        {
            get => (float)GetValue(LowerMaskYValueProperty);
            set => SetValue(LowerMaskYValueProperty, value);
        }

        public float UpperMaskYValue
        {
            get => (float)GetValue(UpperMaskYValueProperty);
            set => SetValue(UpperMaskYValueProperty, value);
        }

        #endregion BindableProperties

        /// <summary>
        /// Bars are 40 units tall and centred on their middle line, so they span -20 to 20 around
        /// it.
        /// </summary>
        private const float InitialAssessmentBarHeight = 40F;
        private const float HalfInitialAssessmentBarHeight = 20F;
        private const float StripeWidth = 9F;
        private const float BottomLineWidth = 5;
        private const float TextSize = 40F;
        private const float MaskLineWidth = 1F;
        private const float MaskSideLineWidth = 4;
        /// <summary>
        /// The shock icon is fitted into a 60 by 60 square. Half of that (30) centres the icon on
        /// the point's x and is also the stripe spacing on bars that are not good.
        /// </summary>
        private const float ShockImageSize = 60F;
        private const float HalfShockImageSize = 30F;
        private const float ShockLineWidth = 4;

        /// <summary>
        /// Loaded in the constructor and shared by every DrawShock call.
        /// </summary>
        private SKSvg svgShockImage;

        public BaseCompressionChartStyle()
        {
            InitizlizeImage();
        }

        /// <summary>
        /// The mask is drawn after the base chart, so its lines sit on top of it.
        /// </summary>
        protected override void DefaultChartRenderer(IChartDrawingContext drawingContext)
        {
            base.DefaultChartRenderer(drawingContext);

            DrawMask(drawingContext);
        }

        protected override void DefaultChartAreaRenderer(IChartDrawingContext drawingContext, IChartArea area)
        {
            if (area is InitialAssessmentAreaModel initialAssessmentAreaChart)
            {
                // Example: with height 400 and LowerMaskYValue 40, this is 400 - 4 * 20 = 320.
                var lowerMaskYEffect = drawingContext.DrawingRect.Height - (drawingContext.DrawingRect.Height / 100 * (LowerMaskYValue / 2));
                var x0 = drawingContext.MapValueToCapPosition(initialAssessmentAreaChart.From);
                var x1 = drawingContext.MapValueToCapPosition(initialAssessmentAreaChart.To);

                // A mapped start of 0 is treated as lying before the visible window. The start is
                // mirrored across drawingContext.From (From 10, area From 6 gives 14), that mirror
                // value is mapped, and the result is negated, so the bar begins at a negative x.
                if (x0 == 0)
                {
                    var fromDuration = drawingContext.From + (drawingContext.From - area.From);
                    x0 = -(drawingContext.MapValueToCapPosition(fromDuration));
                }

                var y0 = -InitialAssessmentBarHeight / 2;
                var y1 = HalfInitialAssessmentBarHeight;

                // The bar must be drawn before the label. DrawInitialAssessmentBar leaves its
                // canvas Save open, and the label method closes it with Restore.
                DrawInitialAssessmentBar(drawingContext, initialAssessmentAreaChart, lowerMaskYEffect, x0, x1, y0, y1);

                DrawInitialAssessmentTimeLabel(drawingContext, initialAssessmentAreaChart, x0, x1, y0, y1);
            }
        }

        protected override void DefaultChartPointRenderer(IChartDrawingContext drawingContext, IChartPoint point)
        {
            DrawShock(drawingContext, point);
            base.DefaultChartPointRenderer(drawingContext, point);
        }

        #region Drawing

        protected void DrawShock(IChartDrawingContext drawingContext, IChartPoint point)
        {
            // Same centre line as the initial-assessment bars, so shocks line up with them.
            var lowerMaskYEffect = drawingContext.DrawingRect.Height - (drawingContext.DrawingRect.Height / 100 * (LowerMaskYValue / 2));
            var position = drawingContext.MapValueToCapPosition(point.Position);

            // Same mirroring as for area starts: a point mapped to 0 is placed at a negative x.
            if (position == 0)
            {
                var positionFrom = drawingContext.From + (drawingContext.From - point.Position);
                position = -(drawingContext.MapValueToCapPosition(positionFrom));
            }

            drawingContext.Canvas.Save();
            // Moves to the icon's top-left corner, 30 left of the point and 30 past the centre
            // line, then flips y so the SVG is drawn in the opposite vertical direction.
            drawingContext.Canvas.Translate(position - HalfShockImageSize, lowerMaskYEffect + HalfShockImageSize);
            drawingContext.Canvas.Scale(1, -1);

            // Width and height are scaled separately, so the icon is stretched to exactly 60 by
            // 60. A 120 by 80 cull rect gives factors 0.5 and 0.75.
            var scalingFactorW = ShockImageSize / svgShockImage.Picture.CullRect.Width;
            var scalingFactorH = ShockImageSize / svgShockImage.Picture.CullRect.Height;
            var matrix = SKMatrix.CreateScale(scalingFactorW, scalingFactorH);

            drawingContext.Canvas.DrawPicture(svgShockImage.Picture, ref matrix);

            // LINE
            drawingContext.Canvas.Translate(HalfShockImageSize, 0);
            // The translate above moves to the icon's horizontal centre. Flipping y back lets the
            // line below run in the original y direction from the same point where the icon was
            // anchored.
            drawingContext.Canvas.Scale(1, -1);

            using (var paint = new SKPaint())
            {
                paint.Color = SKColor.Parse(StyleHelper.GetColor("Primary").ToHex());
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = ShockLineWidth;

                var from = new SKPoint(0, 0);
                // The line is as long as the whole drawing rect is high, so it always reaches past
                // the visible area.
                var to = new SKPoint(0, drawingContext.DrawingRect.Height);
                drawingContext.Canvas.DrawLine(from, to, paint);
            }

            // Undoes both translates and both flips, so later point drawing starts from the
            // caller's frame.
            drawingContext.Canvas.Restore();
        }

        protected void DrawMask(IChartDrawingContext drawingContext)
        {
            var rectHeight = drawingContext.DrawingRect.Height;
            var rectWidth = drawingContext.DrawingRect.Width;
            // Both mask lines are percentages of the full drawing height, worked out by MathHelper
            // from 0 to rectHeight.
            var lowerMaskPositionEffect = MathHelper.GetAbsoluteValueFromPercentage(0, rectHeight, LowerMaskYValue);
            var upperMaskPositionEffect = MathHelper.GetAbsoluteValueFromPercentage(0, rectHeight, UpperMaskYValue);

            using (var mask = new SKPaint())
            {
                mask.Style = SKPaintStyle.Stroke;
                mask.Color = StyleHelper.GetColor("Gray").ToSKColor();
                mask.StrokeWidth = BottomLineWidth;

                // Gray baseline, 5 units thick, along y = 0 across the full width.
                drawingContext.Canvas.DrawLine(new SKPoint(0, 0), new SKPoint(drawingContext.DrawingRect.Width, 0), mask);
            }

            using (var lowerMask = new SKPaint())
            {
                lowerMask.Style = SKPaintStyle.Stroke;
                lowerMask.Color = StyleHelper.GetColor("DustyGray").ToSKColor();
                lowerMask.StrokeWidth = MaskLineWidth;

                // The same thin DustyGray paint draws both the lower and the upper mask line.
                drawingContext.Canvas.DrawLine(new SKPoint(0, lowerMaskPositionEffect), new SKPoint(rectWidth, lowerMaskPositionEffect), lowerMask);
                drawingContext.Canvas.DrawLine(new SKPoint(0, upperMaskPositionEffect), new SKPoint(rectWidth, upperMaskPositionEffect), lowerMask);
            }

            using (var lowerMask = new SKPaint())
            {
                lowerMask.Style = SKPaintStyle.Stroke;
                lowerMask.Color = StyleHelper.GetColor("Green").ToSKColor();
                lowerMask.StrokeWidth = MaskSideLineWidth;

                // Green side bars at x = 0 and x = width join the two mask lines, closing the
                // band.
                drawingContext.Canvas.DrawLine(new SKPoint(0, lowerMaskPositionEffect), new SKPoint(0, upperMaskPositionEffect), lowerMask);
                drawingContext.Canvas.DrawLine(new SKPoint(rectWidth, lowerMaskPositionEffect), new SKPoint(rectWidth, upperMaskPositionEffect), lowerMask);
            }
        }

        /// <summary>
        /// Leaves its outer Save unrestored, so the translated and flipped frame stays active for
        /// DrawInitialAssessmentTimeLabel. Every call must be followed by that method, or the
        /// canvas stack stays one level too deep.
        /// </summary>
        protected void DrawInitialAssessmentBar(IChartDrawingContext drawingContext, InitialAssessmentAreaModel initialAssessmentArea, float middleY, float x0, float x1, float y0, float y1)
        {
            drawingContext.Canvas.Save();
            drawingContext.Canvas.Translate(0, middleY);
            drawingContext.Canvas.Scale(1, -1);

            // The rect is in the flipped frame centred on middleY, so y0 and y1 are offsets from
            // that line.
            var rect = new SKRect(x0, y0, x1, y1);

            if (initialAssessmentArea.IsGood)
            {
                using (var paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Fill;
                    paint.Color = StyleHelper.GetColor("Green").ToSKColor();
                    drawingContext.Canvas.DrawRect(rect, paint);
                }
            }
            else
            {
                using (var paint = new SKPaint())
                using (var stripePaint = new SKPaint())
                {
                    drawingContext.Canvas.Save();
                    // The clip keeps the diagonal stripes inside the bar. The inner Save and
                    // Restore remove the clip but leave the outer transform in place.
                    drawingContext.Canvas.ClipRect(rect, SKClipOperation.Intersect, true);
                    paint.Style = SKPaintStyle.Fill;
                    paint.Color = StyleHelper.GetColor("Orange").ToSKColor();
                    drawingContext.Canvas.DrawRect(rect, paint);

                    stripePaint.Style = SKPaintStyle.Stroke;
                    stripePaint.Color = StyleHelper.GetColor("Red").ToSKColor();
                    stripePaint.StrokeWidth = StripeWidth;

                    // Each stripe moves left by the bar height while crossing it, so stripes lean
                    // at 45 degrees.
                    var side = y1 - y0;
                    // Stripes start every 30 units, from x0 up to 100 past x1. Because each stripe
                    // leans left by 40, starts beyond x1 are needed to fill the right-hand corner;
                    // the clip trims the overshoot.
                    for (var x = x0; x < x1 + ShockLineWidth * 25; x += HalfShockImageSize)
                    {
                        drawingContext.Canvas.DrawLine(new SKPoint(x, y0), new SKPoint(x - side, y1), stripePaint);
                    }

                    drawingContext.Canvas.Restore();
                }
            }
        }

        protected void DrawInitialAssessmentTimeLabel(IChartDrawingContext drawingContext, InitialAssessmentAreaModel initialAssessmentArea, float x0, float x1, float y0, float y1)
        {
            using (var textPaint = new SKPaint())
            using (var bgPaint = new SKPaint())
            {
                // Rounded to whole seconds, away from zero at midpoints: 12.5 becomes 13, followed
                // by the localized seconds suffix.
                var duration = $"{Math.Round(initialAssessmentArea.DurationInSec, MidpointRounding.AwayFromZero)}{Resources.Sec}";
                textPaint.Color = StyleHelper.GetColor("Neutrals").ToSKColor();
                textPaint.IsAntialias = true;
                textPaint.TextSize = TextSize;
                textPaint.IsStroke = false;

                // The advance width sets how wide the background is; the measured bounds below
                // give only its height.
                var widthLabel = textPaint.MeasureText(duration);

                var textRect = new SKRect();
                textPaint.MeasureText(duration, ref textRect);

                // The background box sits just outside the bar's y0 edge. It starts at x0 and is
                // as wide as the text.
                var rect = new SKRect(x0, y0 - textRect.Height, x0 + widthLabel, y0);

                bgPaint.Color = StyleHelper.GetColor("Gray").ToSKColor();
                bgPaint.Style = SKPaintStyle.Fill;

                drawingContext.Canvas.DrawRect(rect, bgPaint);

                // Offset by 1 so the text sits just inside the background box.
                drawingContext.Canvas.DrawText(duration, x0 + 1, y0 - 1, textPaint);

                // Closes the Save left open by DrawInitialAssessmentBar, which drops the translate
                // and flip used for the bar and this label.
                drawingContext.Canvas.Restore();
            }
        }

        #endregion Drawing

        #region Private methods

        /// <summary>
        /// Reads the embedded SVG stream once; the stream is disposed after loading, and only the
        /// parsed picture is kept.
        /// </summary>
        private void InitizlizeImage()
        {
            using (var stream = SkiaHelper.GetImageStream("shock_chart_icon.svg"))
            {
                svgShockImage = new SKSvg();
                svgShockImage.Load(stream);
            }
        }

        #endregion Private methods

        #region BindableProperties

        /// <summary>
        /// Default 0 puts the lower mask line at the bottom of the percentage range.
        /// </summary>
        public static readonly BindableProperty LowerMaskYValueProperty =
            BindableProperty.Create(
                nameof(LowerMaskYValue),
                typeof(float),
                typeof(BaseCompressionChartStyle),
                0F,
                BindingMode.OneWay,
                null,
                OnLowerMaskYValueChanged);

        /// <summary>
        /// Change callback that writes the new value back through the CLR property.
        /// </summary>
        private static void OnLowerMaskYValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as BaseCompressionChartStyle;
            ctrl.LowerMaskYValue = (float)newValue;
        }

        /// <summary>
        /// Default 0; used only by DrawMask for the upper mask line.
        /// </summary>
        public static readonly BindableProperty UpperMaskYValueProperty =
            BindableProperty.Create(
                nameof(UpperMaskYValue),
                typeof(float),
                typeof(BaseCompressionChartStyle),
                0F,
                BindingMode.OneWay,
                null,
                OnUpperMaskYValueChanged);

        /// <summary>
        /// Change callback that writes the new value back through the CLR property.
        /// </summary>
        private static void OnUpperMaskYValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as BaseCompressionChartStyle;
            ctrl.UpperMaskYValue = (float)newValue;
        }

        #endregion BindableProperties
    }
}
