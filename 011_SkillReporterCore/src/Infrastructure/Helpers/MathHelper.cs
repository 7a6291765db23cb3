using System;

namespace SkillReporter.Core.Infrastructure.Helpers
{
    public static class MathHelper
    {
        private const double MmPerInch = 25.4;

        public static double ConvertMmToInches(double mmValue)
        {
            // Rounded to one decimal, e.g. 50 mm gives 1.9685 and returns 2.0 inches.
            return Math.Round(mmValue / MmPerInch , 1);
        }

        public static double ConvertInchesToMm(double inchesValue)
        {
            // Rounded to whole millimetres, e.g. 2 inches gives 50.8 and returns 51 mm.
            return Math.Round(inchesValue * MmPerInch , 0);
        }

        /// <summary>
        /// Returns the part of the range between lowerAbsolute and upperAbsolute that corresponds to the given percentage.
        /// </summary>
        /// <param name="lowerAbsolute">Minimum value of the given range.</param>
        /// <param name="upperAbsolute">Maximum value of the given range.</param>
        /// <param name="percentage">Percentage for which the absolute value is required.</param>
        /// <returns><see cref="float"/>Absolute value.</returns>
        public static float GetAbsoluteValueFromPercentage(float lowerAbsolute , float upperAbsolute , float percentage)
        {
            // Percentage is on a 0 to 100 scale; e.g. range 50 to 60 at 50 returns 5, the span
            // share without lowerAbsolute added.
            return (upperAbsolute - lowerAbsolute) * percentage / 100f;
        }
    }
}
