/*
 * Keeps a chart's value range, the lower and upper mask bounds and where those bounds sit as
 * percentages of the chart's height, and derives from them three slopes in percent per unit of
 * value. There is one slope for each band: below the mask, inside it and above it.
 */
namespace SkillReporter.Core.Models
{
    public partial class ChartTrendingCalculation
    {
        //Variables

        private readonly float lowerMaskRelativePercentagePosition;
        private readonly float upperMaskRelativePercentagePosition;
        private readonly float lowerValue;
        private readonly float upperValue;
        private readonly float upperMaskValue;
        private readonly float lowerMaskValue;
        /// <summary>
        /// Slope of the band below the mask, set by CalculateTrendingValues.
        /// </summary>
        private float belowMaskTrendingValue;
        private float insideMaskTrendingValue;
        private float aboveMaskTrendingValue;

        //Methods

        public float GetInvertedRelativePercentagePointPosition(float value)
            => 100 - GetRelativePercentagePointPosition(value, false);

        private void CalculateTrendingValues()
        {
            // Example: lower mask at 20% with lowerMaskValue 40 gives 20 / 40 = 0.5 percent per
            // unit. A lowerMaskValue of 0 gives infinity or NaN, because float division does not
            // throw.
            belowMaskTrendingValue = lowerMaskRelativePercentagePosition / lowerMaskValue;
            // Example: mask positions 20% and 80% over values 40 and 60 give (80 - 20) / (60 - 40)
            // = 3 percent per unit.
            insideMaskTrendingValue = (upperMaskRelativePercentagePosition - lowerMaskRelativePercentagePosition) / (upperMaskValue - lowerMaskValue);
            // Example: upper mask at 80%, upperMaskValue 60 and upperValue 100 give (100 - 80) /
            // (100 - 60) = 0.5 percent per unit.
            aboveMaskTrendingValue = (100 - upperMaskRelativePercentagePosition) / (upperValue - upperMaskValue);
        }
    }
}
