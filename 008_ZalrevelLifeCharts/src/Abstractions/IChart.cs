using System;
using System.Collections.Generic;

namespace Zalrevel.Life.Charts.Abstractions
{
    public interface IChart
    {
        double MinValue { get; }
        double MaxValue { get; }
    }

    /// <summary>
    /// Position is mapped to the x and Value to the y when XamlChartStyle draws a point.
    /// </summary>
    public interface IChartPoint
    {
        DateTime Position { get; }
        double Value { get; }
    }

    /// <summary>
    /// Spans From..To in time and Min..Max in value; XamlChartStyle fills exactly that rectangle.
    /// </summary>
    public interface IChartArea
    {
        DateTime From { get; }
        DateTime To { get; }
        double Min { get; }
        double Max { get; }
    }

    /// <summary>
    /// Enumerates as position-to-point pairs, like a dictionary keyed by DateTime, with Keys and
    /// Values exposed as lists.
    /// </summary>
    public interface IChartPath : IEnumerable<KeyValuePair<DateTime, IChartPoint>>
    {
        IList<IChartPoint> Values { get; }
        IList<DateTime> Keys { get; }
        int Count { get; }
        IReadOnlyCollection<IChartPoint> VisiblePoints { get; }

        void Add(IChartPoint value);
        bool ContainsKey(DateTime key);
        void SetVisibleContext(IChartDrawingContext drawingContext);
    }

    public interface IChartData
    {
        IList<IChartArea> Areas { get; }
        IList<IChartPoint> Points { get; }
        IList<IChartPath> Paths { get; }
        IReadOnlyCollection<IChartArea> VisibleAreas { get; }
        IReadOnlyCollection<IChartPoint> VisiblePoints { get; }
        IReadOnlyCollection<IChartPath> VisiblePaths { get; }

        void SetVisibleContext(IChartDrawingContext drawingContext);
    }

    public interface IChartStyle
    {
        Action<IChartDrawingContext> ChartRenderer { get; }
        Action<IChartDrawingContext, IChartArea> ChartAreaRenderer { get; }
        Action<IChartDrawingContext, IChartPoint> ChartPointRenderer { get; }
        Action<IChartDrawingContext, IChartPath> ChartPathRenderer { get; }
    }
}
