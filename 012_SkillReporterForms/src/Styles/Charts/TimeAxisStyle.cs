/*
 * Draws a time axis as short dark grey ticks hanging from the top of the strip. Points that carry
 * a title also get bold labels along the bottom edge. Label placement keeps the first and last
 * titled labels on the inner side of their ticks, and every other axis element is switched off.
 */
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Charts;
using static SkillReporter.Core.Infrastructure.Helpers.MathHelper;
using static SkillReporter.Core.Infrastructure.Helpers.StyleHelper;

namespace SkillReporter.Forms.Styles.Charts
{
    public class TimeAxisStyle : XamlAxisStyle
    {
        #region Constants

        /// <summary>
        /// Sizes are fractions of the drawing height: ticks are 40 percent of it and text is half
        /// of it.
        /// </summary>
        private const float RelativeStepHeight = 0.4f;
        private const float RelativeTextHeight = 0.5f;
        private const float ScaleStepWidth = 4f;

        #endregion

        #region Constructors

        public TimeAxisStyle()
        {
            Initialize();
        }

        #endregion

        #region Methods

        protected override void DefaultAxisPointRenderer(IAxisDrawingContext drawingContext, IAxisPoint point)
        {
            if (point is TimePointModel timePoint)
            {
                var x = drawingContext.MapValueToPosition(timePoint.Position);
                using (var paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = GetColor(Color.DarkGray).ToSKColor();
                    paint.StrokeWidth = ScaleStepWidth;
                    // RelativeStepHeight is scaled to a percentage for the helper, so the tick
                    // runs from the top edge down to 0.4 of the height.
                    var height = GetAbsoluteValueFromPercentage(0, drawingContext.DrawingRect.Height, RelativeStepHeight * 100);

                    drawingContext.Canvas.DrawLine(new SKPoint(x, 0), new SKPoint(x, height), paint);
                }

                if (timePoint.IsContainsTitle)
                {
                    using var paint = new SKPaint();
                    paint.Color = GetColor(Color.DarkGray).ToSKColor();
                    paint.IsAntialias = true;
                    paint.TextSize = drawingContext.DrawingRect.Height * RelativeTextHeight;
                    paint.IsStroke = false;
                    paint.FakeBoldText = true;
                    var text = timePoint.Title;
                    var textWidth = paint.MeasureText(text);
                    var xPos = CalculateX(x, textWidth, timePoint);

                    // The text baseline sits one unit above the bottom edge.
                    drawingContext.Canvas.DrawText(text, xPos, drawingContext.DrawingRect.Height - 1, paint);
                }
            }
        }

        /// <summary>
        /// The first titled label starts at its tick, the last ends at it, and any other label is
        /// centred on it. For a tick at 200 and a width of 40, that gives 200, 160 or 180. A point
        /// flagged both first and last is treated as first.
        /// </summary>
        private float CalculateX(float tickX, float textWidth, TimePointModel timePoint)
        {
            float x = 0;

            if (timePoint.IsFirstWithTitle) // It is the first visible label on scale
            {
                x = tickX;
            }
            else
            {
                x = timePoint.IsLastWithTitle ? tickX - textWidth : tickX - textWidth / 2; // It is the last visible label on scale
            }

            return x;
        }

        private void Initialize()
        {
            // Only the points are drawn, which supplies both the ticks and the labels.
            IsPointsVisible = true;
            IsScaleLabelVisible = false;
            IsScalePrimaryStepVisible = false;
            IsScaleSecondaryStepVisible = false;
            IsBarVisible = false;
            IsAreasVisible = false;
        }

        #endregion
    }
}
