/*
 * Chart style with no renderers. Every renderer property returns null, so there is nothing to
 * invoke for the chart, its areas, points or paths.
 */
using System;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts
{
    public class EmptyChartStyle : IChartStyle
    {
        public Action<IChartDrawingContext> ChartRenderer => null;

        public Action<IChartDrawingContext, IChartArea> ChartAreaRenderer => null;

        public Action<IChartDrawingContext, IChartPoint> ChartPointRenderer => null;

        public Action<IChartDrawingContext, IChartPath> ChartPathRenderer => null;
    }
}
