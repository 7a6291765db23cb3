namespace Zalrevel.Life.Charts.Abstractions
{
    public enum AxisBarPosition
    {
        Top,
        Center,
        Bottom,
    }

    /// <summary>
    /// How a path joins its points: Line, Linear and Polyline draw straight segments; Cubic,
    /// EaseInOut and Spline draw curves that leave and enter each point flat.
    /// </summary>
    public enum ChartPathLineShape
    {
        Line,
        Linear,
        Polyline,
        Cubic,
        EaseInOut,
        Spline,
    }

    public enum PinchDirection
    {
        Natural,
        Inverted,
    }

    public static class DefaultLifeDesignValues
    {
        /// <summary>
        /// Dash and gap lengths of the dashed (not good) traces.
        /// </summary>
        public static float[] DashesSetForPath { get; } = { 10f, 10f };
    }
}
