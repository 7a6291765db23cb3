/*
 * Holds a session's ventilation summary: counts and byte percentages of low, good and high
 * ventilations, rate, averages, pre-ventilations and the limits used.
 */
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;

namespace SkillReporter.Core.Models.Training
{
    public class SummaryStatisticVentilationModel
    {
        public Limits VentilationLimits { get; set; }

        public Limits VentilationRateLimits { get; set; }

        public int VentilationLowCount { get; set; }

        public int VentilationGoodCount { get; set; }

        public int VentilationHighCount { get; set; }

        public int VentilationRate { get; set; }

        public byte VentilationGoodPercent { get; set; }

        public byte VentilationHighPercent { get; set; }

        public byte VentilationLowPercent { get; set; }

        public ushort AverageVentilationVolume { get; set; }

        public ushort AverageNumberOfVentilationsPerCycle { get; set; }

        public double AverageInspiratoryTime { get; set; }

        public int VentilationsTotalCount { get; set; }

        public byte PreVentilationCount { get; set; }

        /// <summary>
        /// Subtracts pre-ventilations from the total, for example 20 total with 2 pre-ventilations
        /// gives 18. If PreVentilationCount exceeds the total, the result is negative.
        /// </summary>
        public int TotalNumberOfVentilationsWithoutPreVentilations => VentilationsTotalCount - PreVentilationCount;

        /// <summary>
        /// True for any non-zero pre-ventilation count.
        /// </summary>
        public bool HasPreventilations => PreVentilationCount > 0;
    }
}
