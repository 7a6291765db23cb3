using System;

namespace SkillReporter.Core.Models
{
    /// <summary>
    /// Maps a value onto a 0-100 chart scale in three linear pieces: from 0 up to the lower mask
    /// value, across the mask, and from the upper mask value up to the upper value.
    /// </summary>
    public partial class ChartTrendingCalculation
    {
        public ChartTrendingCalculation(float lowerMaskRelativePercentagePosition, float upperMaskRelativePercentagePosition,
            float lowerValue, float upperValue, float lowerMaskValue, float upperMaskValue)
        {
            this.lowerMaskRelativePercentagePosition = lowerMaskRelativePercentagePosition;
            this.upperMaskRelativePercentagePosition = upperMaskRelativePercentagePosition;
            this.lowerValue = lowerValue;
            this.upperValue = upperValue;
            this.lowerMaskValue = lowerMaskValue;
            this.upperMaskValue = upperMaskValue;

            CalculateTrendingValues();
        }

        /// <summary>
        /// With keepInChart the position is held between 0 and 100, so a value beyond the scale
        /// is drawn at its edge.
        /// </summary>
        public float GetRelativePercentagePointPosition(float value, bool keepInChart)
        {
            float position;

            if (value < lowerMaskValue)
                position = value * belowMaskTrendingValue;
            else if (value <= upperMaskValue)
                position = lowerMaskRelativePercentagePosition + (value - lowerMaskValue) * insideMaskTrendingValue;
            else
                position = upperMaskRelativePercentagePosition + (value - upperMaskValue) * aboveMaskTrendingValue;

            return keepInChart ? Math.Clamp(position, 0, 100) : position;
        }
    }
}
