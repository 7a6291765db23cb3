/*
 * Adds the chart's vertical value range to a drawing context. The range is copied from the chart
 * when the context is constructed. The mapping methods convert between values and vertical pixels
 * within DrawingRect. They differ in how they treat out-of-range values: they pass them through,
 * turn them into NaN, or clamp them to the edges. IsInView tests a single value or a span against
 * the range.
 */
using Zalrevel.Helpers;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;

namespace Zalrevel.Life.Charts
{
    public class ChartDrawingContext : DrawingContext, IChartDrawingContext
    {
        public double MinValue { get; }
        public double MaxValue { get; }
        /// <summary>
        /// Gives the width of the range whichever bound is larger; for example, Min 10 and Max 40
        /// give 30. When the bounds are equal it is zero, and MapValueToDistance divides by it.
        /// </summary>
        public double VerticalSpan => MathHelper.Max(MaxValue, MinValue) - MathHelper.Min(MaxValue, MinValue);

        public ChartDrawingContext(IChart chart, ICanvasSynchronisationContext canvasSynchronisationContext, SKPaintSurfaceEventArgs e) : base (canvasSynchronisationContext, e)
        {
            MinValue = chart.MinValue;
            MaxValue = chart.MaxValue;
        }
        public ChartDrawingContext(ILifeChart chart, ICanvasSynchronisationContext canvasSynchronisationContext, SKPaintSurfaceEventArgs e) : base(canvasSynchronisationContext, e)
        {
            MinValue = chart.MinValue;
            MaxValue = chart.MaxValue;
        }

        /// <summary>
        /// Scales pixels by span over height and takes the absolute value. With span 30 and height
        /// 300, both 50 and -50 pixels map to 5.
        /// </summary>
        public double MapDistanceToValue(float value)
        {
            var valueDimensionConvertor = VerticalSpan / DrawingRect.Height;
            return Math.Abs(valueDimensionConvertor * value);
        }

        /// <summary>
        /// Inverse scaling without Abs, so a negative value gives a negative distance.
        /// </summary>
        public float MapValueToDistance(double value)
        {
            var valueDimensionConvertor = DrawingRect.Height / VerticalSpan;
            return (float)(value * valueDimensionConvertor);
        }

        public float MapValueToVisiblePosition(double value)
        {
            var relativeValue = MathHelper.GetPercentage(MaxValue, MinValue, value);
            // A relative position outside 0 to 1 is replaced with NaN, so the returned position is
            // NaN and not a point off the drawing area.
            if (relativeValue > 1 || relativeValue < 0)
            {
                relativeValue = double.NaN;
            }
            return (float)(relativeValue * DrawingRect.Height);
        }

        public float MapValueToPosition(double value)
        {
            var relativeValue = MathHelper.GetPercentage(MaxValue, MinValue, value);
            return (float)(relativeValue * DrawingRect.Height);
        }
        public float MapValueToCapPosition(double value)
        {
            var relativeValue = MathHelper.GetPercentage(MaxValue, MinValue, value);
            // Clamps the relative position so that out-of-range values land on the top or bottom
            // edge.
            if(relativeValue > 1)
            {
                relativeValue = 1;
            }
            if(relativeValue < 0)
            {
                relativeValue = 0;
            }
            return (float)(relativeValue * DrawingRect.Height);
        }

        public bool IsInView(double value)
        {
            return MathHelper.IsBetween(value, MinValue, MaxValue, true);
        }
        /// <summary>
        /// Returns false only when both ends lie beyond the same side of the range. Neither the
        /// ends nor the bounds need to be ordered, and a span that covers the whole range counts as
        /// visible.
        /// </summary>
        public bool IsInView(double value1, double value2)
        {
            if(value1 > MinValue && value1 > MaxValue && value2 > MinValue && value2 > MaxValue)
            {
                return false;
            }  
            if(value1 < MinValue && value1 < MaxValue && value2 < MinValue && value2 < MaxValue)
            {
                return false;
            }
            return true;
        }
    }
}
