using System;
using System.Collections.Generic;

namespace Zalrevel.Life.Charts.Abstractions
{
    /// <summary>
    /// Mirrors IChart without deriving from it.
    /// </summary>
    public interface ILifeChart
    {
        double MinValue { get; }
        double MaxValue { get; }
    }

    /// <summary>
    /// Derives IChartPoint and IReadOnlyCollection is covariant, so life points can be passed to
    /// XamlChartStyle.DrawPathLine.
    /// </summary>
    public interface ILifeChartPoint : IChartPoint
    {
    }

    public interface ILifeBarPoint : ILifeChartPoint
    {
        bool IsGood { get; }
    }

    public interface ILifeCompressionPoint : ILifeChartPoint
    {
    }

    /// <summary>
    /// Adds nothing to IChartArea, so XamlChartStyle's area renderer can draw it.
    /// </summary>
    public interface ILifeChartArea : IChartArea
    {
    }

    /// <summary>
    /// Not an IChartPath: it has no keys, only the Values list, and adds IsGood.
    /// </summary>
    public interface ILifeChartPath
    {
        bool IsGood { get; }
        IList<ILifeChartPoint> Values { get; }
        IReadOnlyCollection<ILifeChartPoint> VisiblePoints { get; }

        void SetVisibleContext(IChartDrawingContext drawingContext);
    }

    public interface ILifeCompressionPath : ILifeChartPath
    {
    }

    public interface ILifeChartData
    {
        IList<ILifeChartArea> Areas { get; }
        IList<ILifeChartPoint> Points { get; }
        IList<ILifeChartPath> Paths { get; }
        IReadOnlyCollection<ILifeChartArea> VisibleAreas { get; }
        IReadOnlyCollection<ILifeChartPoint> VisiblePoints { get; }
        IReadOnlyCollection<ILifeChartPath> VisiblePaths { get; }

        void SetVisibleContext(IChartDrawingContext drawingContext);
    }

    public interface ILifeChartStyle
    {
        Action<IChartDrawingContext> ChartRenderer { get; }
        Action<IChartDrawingContext, ILifeChartArea> ChartAreaRenderer { get; }
        Action<IChartDrawingContext, ILifeChartPoint> ChartPointRenderer { get; }
        Action<IChartDrawingContext, ILifeChartPath> ChartPathRenderer { get; }
    }

    public interface IChartWithMask
    {
    }
}
