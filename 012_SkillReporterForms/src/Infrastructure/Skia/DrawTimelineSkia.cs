/*
 * Draws a 10-unit-high timeline segment, either plain green or orange with red diagonal stripes
 * clipped to its bounds. It also maps a time to an x position along a fixed 923-unit timeline. The
 * canvas and paint belong to the caller, and the shared paint is modified by each draw.
 */
using System;
using SkiaSharp;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;
using static SkiaSharp.Views.Forms.Extensions;

namespace SkillReporter.Forms.Infrastructure.Skia
{
    public class DrawTimelineSkia
    {
        private const float StripeWidth = 9;
        private const int TimeLineDataWidth = 923;

        private SKCanvas canvas;

        private SKPaint paint;

        public DrawTimelineSkia(SKCanvas canvas, SKPaint paint)
        {
            this.canvas = canvas;
            this.paint = paint;
        }

        public void TimelineRect(bool isGood, float x0, float x1)
        {
            const int stripeHeight = 10;
            var rect = new SKRect(x0, 0 , x1, stripeHeight);

            if (isGood)
            {
                paint.Style = SKPaintStyle.Fill;
                paint.Color = StyleHelper.GetColor("Green").ToSKColor();
                canvas.DrawRect(rect, paint);
            }
            else
            {
                canvas.Save();
                canvas.ClipRect(rect, SKClipOperation.Intersect, true);

                paint.Style = SKPaintStyle.Fill;
                paint.Color = StyleHelper.GetColor("Orange").ToSKColor();
                canvas.DrawRect(rect, paint);
                // Stripes start every 30 units from x0. The loop runs 100 units past x1 so the
                // slanted stripes, which lean back 10 units, still cover the right end once
                // clipped.
                for (float i = x0; i < x1 + 100; i += 30)
                {
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = StyleHelper.GetColor("Red").ToSKColor();
                    paint.StrokeWidth = StripeWidth;

                    canvas.DrawLine(new SKPoint(i, 0), new SKPoint(i - stripeHeight, stripeHeight), paint);
                }

                canvas.Restore();
            }
        }

        /// <summary>
        /// Maps the point's share of the start-to-end span onto 0 to 923 and clamps it to that
        /// range. For example, 2.5h into a 10h span gives 0.25 × 923 = 230.75. When start equals
        /// end the float division by zero gives 923 for later points, 0 for earlier ones, and NaN
        /// at the start itself.
        /// </summary>
        public float MapDateTimeToX(DateTime startTime, DateTime endTime, DateTime pointTime)
        {
            var fullTime = (endTime - startTime).Ticks;
            var pointTimeSlice = pointTime - startTime;
            var result = ((float)(pointTimeSlice).Ticks) / fullTime * TimeLineDataWidth;
            if (result < 0) result = 0;
            if (result > TimeLineDataWidth) result = TimeLineDataWidth;
            return result;
        }
    }
}
