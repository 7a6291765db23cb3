/*
 * Holds one chart region bounded by a value range and a time range. The shorter constructors leave
 * one range open with extreme sentinels, which ChartData skips when it measures data extents.
 */
using System;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;

namespace Zalrevel.Life.Charts
{
    public class ChartArea : IChartArea
    {
        /// <summary>
        /// Note that max comes before min in every constructor.
        /// </summary>
        public ChartArea(double max, double min, DateTime from, DateTime to)
        {
            Min = min;
            Max = max;
            From = from;
            To = to;
        }
        public ChartArea(double max, double min) : this(max, min, DateTime.MinValue, DateTime.MaxValue)
        {
        }
        public ChartArea(DateTime from, DateTime to) : this(double.PositiveInfinity, double.NegativeInfinity, from, to)
        {
        }

        public double Max { get; set; }
        public double Min { get; set; }

        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }
}
