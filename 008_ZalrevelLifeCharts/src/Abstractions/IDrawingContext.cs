using System;
using SkiaSharp;

namespace Zalrevel.Life.Charts.Abstractions
{
    /// <summary>
    /// One paint of one view: its canvas and size, and the time window shown across its width.
    /// </summary>
    public interface IDrawingContext
    {
        SKCanvas Canvas { get; }
        SKRect DrawingRect { get; }
        DateTime From { get; }
        DateTime To { get; }

        bool IsInView(DateTime value);
        bool IsInView(DateTime from, DateTime to);
        float MapValueToPosition(DateTime value);
        float MapValueToCapPosition(DateTime value);
        float MapValueToVisiblePosition(DateTime value);
    }

    public interface IAxisDrawingContext : IDrawingContext
    {
    }

    /// <summary>
    /// Adds the value range shown across the height.
    /// </summary>
    public interface IChartDrawingContext : IDrawingContext
    {
        double MinValue { get; }
        double MaxValue { get; }

        bool IsInView(double value);
        bool IsInView(double value1, double value2);
        float MapValueToPosition(double value);
        float MapValueToCapPosition(double value);
    }

    public interface ICanvas
    {
        void Refresh();
    }

    /// <summary>
    /// The time window shared by the views registered with it; gestures on any of them move or
    /// scale it for all.
    /// </summary>
    public interface ICanvasSynchronisationContext
    {
        DateTime From { get; }
        DateTime To { get; }

        void AddSynchronizedView(ICanvas view);
        void RemoveSynchronizedView(ICanvas view);

        void PanStarted();
        /// <param name="relativeDistance">Distance moved since the start, as a fraction of the view width.</param>
        void PanRunning(double relativeDistance);
        void PanCompleted();
        void PanCanceled();

        void PinchStarted();
        /// <param name="scaleFactor">Factor applied to the window length.</param>
        void PinchRunning(double scaleFactor);
        void PinchCompleted();
        void PinchCanceled();
    }
}
