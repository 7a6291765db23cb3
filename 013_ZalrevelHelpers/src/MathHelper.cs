using System;
using System.Collections.Generic;

namespace Zalrevel.Helpers
{
    public static class MathHelper
    {
        public static Random Random { get; } = new Random();

        public static double Max(double a, double b) => Math.Max(a, b);

        public static double Min(double a, double b) => Math.Min(a, b);

        /// <summary>Where value lies between min (0) and max (1); outside the range it is below 0 or above 1.</summary>
        public static double GetPercentage(double max, double min, double value) => (value - min) / (max - min);

        public static bool IsBetween(double value, double bound1, double bound2, bool inclusive)
        {
            // The bounds may come in either order.
            var min = Math.Min(bound1, bound2);
            var max = Math.Max(bound1, bound2);
            return inclusive ? value >= min && value <= max : value > min && value < max;
        }

        /// <summary>The value at relative (0..1) between from and to.</summary>
        public static double GetAbsoluteValueFromRelative(double from, double to, double relative) => from + (to - from) * relative;

        public static double GetAbsoluteValueFromRelative(double range, double relative) => GetAbsoluteValueFromRelative(0, range, relative);

        /// <summary>The multiples of step from from to to, both included.</summary>
        public static IEnumerable<DateTime> GetRange(DateTime from, DateTime to, TimeSpan step)
        {
            // Rounds from up to the next multiple of step: with 15 minutes, 10:07 starts at 10:15,
            // while 10:15 stays. A zero step throws DivideByZeroException.
            var first = (from.Ticks + step.Ticks - 1) / step.Ticks * step.Ticks;
            // Stops at the last multiple not after to; a to before the first multiple yields
            // nothing.
            for (var ticks = first; ticks <= to.Ticks; ticks += step.Ticks)
                yield return new DateTime(ticks, from.Kind);
        }
    }

    public static class FloatExtensions
    {
        /// <summary>Flips a y position within height when inverted.</summary>
        public static float GetInvertedSafe(this float value, bool isInverted, float height) => isInverted ? height - value : value;

        public static double GetInvertedSafe(this double value, bool isInverted, double height) => isInverted ? height - value : value;

        public static float GetInvertedSafe(this int value, bool isInverted, float height) => ((float)value).GetInvertedSafe(isInverted, height);
    }

    public static class BindableObjectExtensions
    {
        public static T GetValue<T>(this Xamarin.Forms.BindableObject bindable, Xamarin.Forms.BindableProperty property)
            => (T)bindable.GetValue(property);
    }
}
