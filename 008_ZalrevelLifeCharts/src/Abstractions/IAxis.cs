using System;
using System.Collections.Generic;

namespace Zalrevel.Life.Charts.Abstractions
{
    public interface IAxis
    {
    }

    public interface IAxisPoint
    {
        DateTime Position { get; }
    }

    /// <summary>
    /// From is read-only but To can be set, so an area can be stretched after it is made.
    /// </summary>
    public interface IAxisArea
    {
        DateTime From { get; }
        DateTime To { get; set; }
    }

    public interface IAxisData
    {
        /// <summary>
        /// Points and Areas can be edited; the Visible collections are read-only to callers.
        /// </summary>
        IList<IAxisPoint> Points { get; }
        IList<IAxisArea> Areas { get; }
        IReadOnlyCollection<IAxisPoint> VisiblePoints { get; }
        IReadOnlyCollection<IAxisArea> VisibleAreas { get; }

        void SetVisibleContext(IAxisDrawingContext drawingContext);
    }

    public interface IAxisStyle
    {
        Action<IAxisDrawingContext> AxisRenderer { get; }
        Action<IAxisDrawingContext, IAxisArea> AxisAreaRenderer { get; }
        Action<IAxisDrawingContext, IAxisPoint> AxisPointRenderer { get; }
    }

    public interface ILifeAxis
    {
    }

    /// <summary>
    /// Adds nothing to IAxisPoint; a position is all a life axis point carries.
    /// </summary>
    public interface ILifeAxisPoint : IAxisPoint
    {
    }

    /// <summary>
    /// Does not derive from IAxisArea, so a life area cannot go where an IAxisArea is expected, and
    /// its To is read-only.
    /// </summary>
    public interface ILifeAxisArea
    {
        DateTime From { get; }
        DateTime To { get; }
        bool IsGood { get; }
    }

    public interface ILifePauseArea : ILifeAxisArea
    {
        string DurationText { get; }
    }

    public interface ILifePauseAreaWithShock : ILifePauseArea
    {
        DateTime ShockTime { get; }
        string PreshockDurationText { get; }
        string PostshockDurationText { get; }
    }

    public interface ILifeAxisData
    {
        IList<ILifeAxisPoint> Points { get; }
        IList<ILifeAxisArea> Areas { get; }
        IReadOnlyCollection<ILifeAxisPoint> VisiblePoints { get; }
        IReadOnlyCollection<ILifeAxisArea> VisibleAreas { get; }

        void SetVisibleContext(IAxisDrawingContext drawingContext);
    }

    public interface ILifeAxisStyle
    {
        Action<IAxisDrawingContext> AxisRenderer { get; }
        Action<IAxisDrawingContext, ILifeAxisArea> AxisAreaRenderer { get; }
        Action<IAxisDrawingContext, ILifeAxisPoint> AxisPointRenderer { get; }
    }
}
