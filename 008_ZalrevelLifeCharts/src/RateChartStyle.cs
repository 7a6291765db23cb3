/*
 * Draws a chart path in two passes, split by a horizontal band whose edges come from the relative
 * upper and lower mask positions scaled to the drawing height and flipped when the chart is
 * inverted. Parts outside the band are drawn in the good-event color and parts inside are drawn
 * dashed in the bad-event color.
 */
using Zalrevel.Helpers;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Linq;

namespace Zalrevel.Life.Charts
{
    public class RateChartStyle : LifeChartStyle
    {
        protected override void DefaultChartPathRenderer(IChartDrawingContext drawingContext, ILifeChartPath path)
        {
            
            var height = drawingContext.DrawingRect.Height;
            var upperY = (float)MathHelper.GetAbsoluteValueFromRelative(0, height, RelativeUpperMaskPosition).GetInvertedSafe(IsChartInverted, drawingContext.DrawingRect.Height);
            var lowerY = (float)MathHelper.GetAbsoluteValueFromRelative(0, height, RelativeLowerMaskPosition).GetInvertedSafe(IsChartInverted, drawingContext.DrawingRect.Height);
                
            // The rectangle spans the full drawing width, so only the vertical position decides
            // which pass draws a point.
            var maskRect = new SKRect(0, upperY, drawingContext.DrawingRect.Width, lowerY);

            path.SetVisibleContext(drawingContext);

            //Outside mask
            drawingContext.Canvas.Save();

            PathLineEffect = null;
            PathPaint.Color = GoodEventColor.ToSKColor();

            // The Difference clip removes the band with antialiased edges, so this pass draws only
            // above and below it.
            drawingContext.Canvas.ClipRect(maskRect, SKClipOperation.Difference, true);
            DrawPathLine(path.VisiblePoints.ToList(), drawingContext);

            // Restoring drops the Difference clip before the inside pass. Without it, the
            // Intersect clip would combine with the Difference clip and draw nothing.
            drawingContext.Canvas.Restore();

            //Inside mask
            drawingContext.Canvas.Save();

            drawingContext.Canvas.ClipRect(maskRect, SKClipOperation.Intersect, true);
            PathPaint.Color = BadEventColor.ToSKColor();
            PathPaint.PathEffect = SKPathEffect.CreateDash(DefaultLifeDesignValues.DashesSetForPath, 20);
            DrawPathLine(path.VisiblePoints.ToList(), drawingContext);

            drawingContext.Canvas.Restore();
        }
    }
}
