/*
 * Paints hand-position areas on an axis as bands that fill the full height of the axis drawing
 * rect, between the mapped From and To of each HandPositionAreaModel. Good areas are filled green.
 * Others are white with an orange border and orange diagonal stripes clipped to the band. Scale
 * labels, steps, bar and points are turned off and areas are turned on, so only these bands show.
 */
using Xamarin.Forms;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Charts;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace SkillReporter.Forms.Styles.Charts
{
    public class HandPositionAxisStyle : XamlAxisStyle
    {
        private const float StripeWidth = 5F;
        private const float BorderWidth = 4F;

        public HandPositionAxisStyle()
        {
            Initialize();
        }

        protected override void DefaultAxisAreaRenderer(IAxisDrawingContext drawingContext, IAxisArea area)
        {
            if (!IsAreasVisible) return;

            // Areas of any other type are skipped without drawing.
            if (!(area is HandPositionAreaModel handPositionArea)) return;

            var x0 = drawingContext.MapValueToCapPosition(handPositionArea.From);
            var x1 = drawingContext.MapValueToCapPosition(handPositionArea.To);
            var y0 = drawingContext.DrawingRect.Top;
            var y1 = drawingContext.DrawingRect.Bottom;

            // Stripes move left by the full band height, giving a 45-degree slant.
            var side = drawingContext.DrawingRect.Height;

            var rect = new SKRect(x0, y0, x1, y1);

            if (handPositionArea.IsGood)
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
                using (var borderPaint = new SKPaint())
                using (var stripePaint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Fill;
                    paint.Color = Color.White.ToSKColor();

                    borderPaint.Style = SKPaintStyle.Stroke;
                    borderPaint.Color = StyleHelper.GetColor("Orange").ToSKColor();
                    borderPaint.StrokeWidth = BorderWidth;

                    stripePaint.Style = SKPaintStyle.Stroke;
                    stripePaint.Color = StyleHelper.GetColor("Orange").ToSKColor();
                    stripePaint.StrokeWidth = StripeWidth;

                    drawingContext.Canvas.Save();
                    // The clip also cuts the outer half of the 4-unit border stroke, which is
                    // centred on the rect edge, so about 2 units of it show.
                    drawingContext.Canvas.ClipRect(rect, SKClipOperation.Intersect, true);

                    drawingContext.Canvas.DrawRect(rect, paint);
                    drawingContext.Canvas.DrawRect(rect, borderPaint);

                    // Stripes start every 15 units and run from y = 0 down to y = side. Going 100
                    // past x1 fills the right corner whenever the band is at most 100 units high;
                    // the clip trims the rest.
                    for (var x = x0; x < x1 + 100; x += 15)
                    {
                        drawingContext.Canvas.DrawLine(new SKPoint(x, 0), new SKPoint(x - side, side), stripePaint);
                    }

                    drawingContext.Canvas.Restore();
                }
            }
        }

        private void Initialize()
        {
            IsPointsVisible = false;
            IsScaleLabelVisible = false;
            IsScalePrimaryStepVisible = false;
            IsScaleSecondaryStepVisible = false;
            IsBarVisible = false;
            IsAreasVisible = true;
        }
    }
}
