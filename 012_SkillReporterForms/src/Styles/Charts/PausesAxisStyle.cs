/*
 * Draws pause intervals on an axis strip. Each pause becomes a box in the bottom third of the axis
 * height, with a dark label above it. A good pause gets a solid green box; any other pause gets a
 * white box with an orange border and orange diagonal hatching. DefaultAxisAreaRenderer maps the
 * pause bounds to x positions and passes them first to DrawRect and then to DrawText, so the label
 * is painted after the box. A shock pause gets two labels, one for before the shock and one for
 * after it, split by a vertical line at the shock time. Any other pause gets a single rounded
 * duration label at its right end.
 */
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using static SkillReporter.Core.Infrastructure.Helpers.StyleHelper;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Forms.Infrastructure.Helpers;
using System;
using SkillReporter.Core.Presentation.Localization;

namespace SkillReporter.Forms.Styles.Charts
{
    public class PausesAxisStyle : XamlAxisStyle
    {
        #region Constants

        /// <summary>
        /// Stroke width of the hatch lines. The lines themselves are spaced 15 units apart in
        /// DrawRect.
        /// </summary>
        private const float StripeWidth = 5f;
        private const float BorderWidth = 4f;
        private const float ShockLineWidth = 4f;
        /// <summary>
        /// Both Relative constants are fractions of the drawing height. For a height of 60 the text
        /// is 30 high, and its baseline sits 0.13 × 60 = 7.8 above the two-thirds line at 40, so at
        /// 32.2.
        /// </summary>
        private const float RelativeTextHeight = 0.5f;
        private const float RelativeTextBottomMargin = 0.13f;

        #endregion

        #region Constructors

        public PausesAxisStyle()
        {
            Initialize();
        }

        #endregion

        protected override void DefaultAxisAreaRenderer(IAxisDrawingContext drawingContext, IAxisArea area)
        {
            // Nothing is drawn when areas are hidden or when the area is not a PauseAreaModel.
            if (!IsAreasVisible)
            {
                return;
            }

            if (!(area is PauseAreaModel pauseArea))
            {
                return;
            }

            var x0 = drawingContext.MapValueToCapPosition(pauseArea.From);
            var x1 = drawingContext.MapValueToCapPosition(pauseArea.To);
            // A start that maps to 0 is mirrored around drawingContext.From and the mapped result
            // is negated, giving a negative left edge. Example: From 100 and a pause start of 90
            // give a time of 110; if 110 maps to 20, x0 becomes -20.
            if (x0 == 0)
            {
                var time = drawingContext.From + (drawingContext.From - pauseArea.From);
                x0 = -drawingContext.MapValueToCapPosition(time);
            }

            // y0 and y1 span the full drawing height, and DrawRect and DrawText each take their
            // own fractions of it.
            const int y0 = 0;
            var y1 = drawingContext.DrawingRect.Height;

            var height = drawingContext.DrawingRect.Height;
            DrawRect(drawingContext, pauseArea, height, x0, x1, y0, y1);
            DrawText(drawingContext, pauseArea, x0, x1, y0, y1);
        }

        #region Methods

        private void Initialize()
        {
            // Every other axis element is switched off, so this style shows only the pause areas.
            IsPointsVisible = false;
            IsScaleLabelVisible = false;
            IsScalePrimaryStepVisible = false;
            IsScaleSecondaryStepVisible = false;
            IsBarVisible = false;
            IsAreasVisible = true;
        }

        private void DrawRect(IAxisDrawingContext drawingContext, PauseAreaModel pauseArea, float height, float x0, float x1, float y0, float y1)
        {
            // The box covers only the bottom third of the height. For a height of 60 it runs from
            // y 40 to 60, which leaves the upper two thirds for the label drawn by DrawText.
            var rectangle = new SKRect(x0, (height / 3f) * 2, x1, height);
            if (pauseArea.IsGood)
            {
                using var paint = new SKPaint();
                paint.Style = SKPaintStyle.Fill;
                paint.Color = GetColor(Color.Green).ToSKColor();

                drawingContext.Canvas.DrawRect(rectangle, paint);
            }
            else
            {
                using var bg = new SKPaint();
                using var borderPaint = new SKPaint();
                using var stripePaint = new SKPaint();
                bg.Style = SKPaintStyle.Fill;
                bg.Color = Xamarin.Forms.Color.White.ToSKColor();

                borderPaint.Style = SKPaintStyle.Stroke;
                borderPaint.Color = GetColor(Color.Orange).ToSKColor();
                borderPaint.StrokeWidth = BorderWidth;

                stripePaint.Style = SKPaintStyle.Stroke;
                stripePaint.Color = GetColor(Color.Orange).ToSKColor();
                stripePaint.StrokeWidth = StripeWidth;

                // Canvas state is saved before clipping so that Restore removes the clip to the
                // box. Without it, the clip that trims the hatch lines would also cut off the
                // label drawn afterwards. Because the clip is set before the border is stroked,
                // only the inner half of the centred border stroke stays visible.
                drawingContext.Canvas.Save();

                drawingContext.Canvas.ClipRect(rectangle, SKClipOperation.Intersect, true);
                drawingContext.Canvas.DrawRect(rectangle, bg);
                drawingContext.Canvas.DrawRect(rectangle, borderPaint);
                // Each hatch line runs from (step, 0) down and to the left to (step − height,
                // height). A line starting up to one height to the right of x1 therefore still
                // crosses the box, which is why the loop runs 100 past x1. The clip trims every
                // line to the box.
                for (var step = x0; step < x1 + 100; step += 15)
                {
                    drawingContext.Canvas.DrawLine(new SKPoint(step, 0), new SKPoint(step - height, height), stripePaint);
                }

                drawingContext.Canvas.Restore();
            }
        }

        private void DrawText(IAxisDrawingContext drawingContext, PauseAreaModel pauseArea, float x0, float x1, float y0, float y1)
        {
            using var paintBg = new SKPaint();
            using var paintText = new SKPaint();
            using var paintStick = new SKPaint();
            paintText.Color = GetColor(Color.Neutrals).ToSKColor();
            paintText.IsAntialias = true;
            paintText.TextSize = drawingContext.DrawingRect.Height * RelativeTextHeight;
            paintText.IsStroke = false;
            paintText.FakeBoldText = true;
            paintText.Typeface = SkiaHelper.GetTypefaceByCurrentLocale();

            // Each label sits on a dark grey box that reaches from the top down to the two-thirds
            // line, directly above the pause box.
            paintBg.Color = GetColor(Color.DarkGray).ToSKColor();
            paintBg.Style = SKPaintStyle.Fill;
            if (pauseArea.IsShockPause)
            {
                var preshockText = $"{pauseArea.PreshockDurationInSec}{Resources.Sec}";
                var postshockText = $"{pauseArea.PostshockDurationInSec}{Resources.Sec}";
                var time = drawingContext.MapValueToCapPosition(pauseArea.ShockTime);

                // Same reflection as for the pause start: a shock time that maps to 0 is mirrored
                // around drawingContext.From, and its mapped position is negated.
                if (time == 0)
                {
                    var date = drawingContext.From + (drawingContext.From - pauseArea.ShockTime);
                    time = -drawingContext.MapValueToCapPosition(date);
                }

                var textPreshockWidth = paintText.MeasureText(preshockText);
                var textBounds = new SKRect();
                paintText.MeasureText(preshockText, ref textBounds);

                var preX0 = x0;
                var preX1 = x0 + textPreshockWidth;
                // The pre-shock label starts at the pause start but may not cross the shock line;
                // when it would, it is shifted left so that it ends exactly at the shock. Example:
                // x0 = 100, text width 50 and shock at 130 give a box from 80 to 130.
                if (preX1 > time)
                {
                    preX0 = x0 - (preX1 - time);
                    preX1 = time;
                }

                SKRect rectPre = new SKRect(preX0, y0, preX1, (y1 / 3f) * 2);
                drawingContext.Canvas.DrawRect(rectPre, paintBg);
                drawingContext.Canvas.DrawText(preshockText, preX0 + 1, (y1 / 3f) * 2 - RelativeTextBottomMargin * drawingContext.DrawingRect.Height, paintText);

                float textPostshockWidth = paintText.MeasureText(postshockText);
                var textPostBounds = new SKRect();
                paintText.MeasureText(postshockText, ref textPostBounds);
                // The post-shock label box starts at the shock line, with its text 3 units in from
                // that line.
                var rectPost = new SKRect(time, y0, time + textPostshockWidth, (y1 / 3f) * 2);
                drawingContext.Canvas.DrawRect(rectPost, paintBg);
                drawingContext.Canvas.DrawText(postshockText, time + 3, (y1 / 3f) * 2 - RelativeTextBottomMargin * drawingContext.DrawingRect.Height, paintText);

                paintStick.Color = GetColor(Color.JellyBean).ToSKColor();
                paintStick.Style = SKPaintStyle.Stroke;
                paintStick.StrokeWidth = ShockLineWidth;

                // The shock line spans the full drawing height, so it crosses both the label row
                // and the pause box.
                drawingContext.Canvas.DrawLine(new SKPoint(time, 0), new SKPoint(time, drawingContext.DrawingRect.Height), paintStick);
            }
            else
            {
                // Duration is rounded to whole seconds with halves going away from zero, so 2.5
                // becomes 3. The shock branch prints its durations unrounded.
                var durationNumber = Math.Round(pauseArea.DurationInSec, 0, MidpointRounding.AwayFromZero);
                var durationText = $"{durationNumber}{Resources.Sec}";
                float textWidth = paintText.MeasureText(durationText);
                var textBounds = new SKRect();
                paintText.MeasureText(durationText, ref textBounds);
                // The label is right-aligned to the pause end: its box starts 6 units before the
                // text width, and the text starts 3 units in. Example: x1 = 200 and width 40 give
                // a box from 154 and text from 157.
                SKRect rectText = new SKRect(x1 - textWidth - 6, y0, x1, (y1 / 3f) * 2);
                drawingContext.Canvas.DrawRect(rectText, paintBg);
                drawingContext.Canvas.DrawText(durationText, x1 - textWidth - 3, (y1 / 3f) * 2 - RelativeTextBottomMargin * drawingContext.DrawingRect.Height, paintText);
            }
        }

        #endregion
    }
}
