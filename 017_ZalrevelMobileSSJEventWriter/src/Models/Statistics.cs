namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.Statistics
{
    /// <summary>
    /// The session's statistics; a value the manikin did not report stays null.
    /// </summary>
    public class Statistics
    {
        public CompressionDepthStatistics CompressionDepthStatistics { get; set; }
        public CompressionRateStatistics CompressionRateStatistics { get; set; }
        public GeneralCompressionStatistics GeneralCompressionStatistics { get; set; }
        public GeneralVentilationStatistics GeneralVentilationStatistics { get; set; }
        public VentilationRateStatistics VentilationRateStatistics { get; set; }
        public VentilationVolumeStatistics VentilationVolumeStatistics { get; set; }
        public HpCprStatistics HpCprStatistics { get; set; }
        public GeneralPauseStatistics GeneralPauseStatistics { get; set; }
    }

    /// <summary>
    /// Percentages are whole-number ints and standard deviations are floats; every value is
    /// nullable.
    /// </summary>
    public class CompressionDepthStatistics
    {
        public int? AverageCompressionDepth { get; set; }
        public int? PctAdequateDepth { get; set; }
        public int? PctCompWithCompleteRelease { get; set; }
        public int? PctTooDeepDepth { get; set; }
        public int? PctTooShallowDepth { get; set; }
        public float? StdDevCompressionDepth { get; set; }
    }

    public class CompressionRateStatistics
    {
        public int? AverageCompressionRate { get; set; }
        public int? PctAdequateRate { get; set; }
        public int? PctCompressionsTooFast { get; set; }
        public int? PctCompressionsTooSlow { get; set; }
        public float? StdDevCompressionRate { get; set; }
    }

    public class GeneralCompressionStatistics
    {
        public int? AverageNumberOfCompressionsPerCycle { get; set; }
        /// <summary>
        /// HandsOnTime has no unit stated; PercentHandsOnTime is a whole percentage.
        /// </summary>
        public int? HandsOnTime { get; set; }
        public int? MaxNumberOfCompressionsPerCycle { get; set; }
        public int? MinNumberOfCompressionsPerCycle { get; set; }
        public int? NumberOfCompressionInactivityPeriods { get; set; }
        public int? NumberOfCompressionsWithNoErrors { get; set; }
        public int? PercentHandsOnTime { get; set; }
        public int? TotalNumberOfCompressionCycles { get; set; }
        public int? TotalNumberOfCompressions { get; set; }
    }

    public class GeneralVentilationStatistics
    {
        /// <summary>
        /// AvgInflationTime has no unit stated; the counts per cycle are whole numbers.
        /// </summary>
        public int? AverageNumberOfVentilationsPerCycle { get; set; }
        public int? AvgInflationTime { get; set; }
        public int? MaxNumberOfVentilationsPerCycle { get; set; }
        public int? MinNumberOfVentilationsPerCycle { get; set; }
        public int? NumberOfVentilations { get; set; }
        public int? TotalNumberOfVentilationCycles { get; set; }
    }

    public class VentilationRateStatistics
    {
        public int? AvgVentilationRate { get; set; }
        public int? PctVentilationAdequateRate { get; set; }
        public int? PctVentilationTooFast { get; set; }
        public int? PctVentilationTooSlow { get; set; }
        public float? StdDevVentilationRate { get; set; }
    }

    public class VentilationVolumeStatistics
    {
        public int? AvgVentilationVolume { get; set; }
        public int? PctVentilationAdequateVolume { get; set; }
        public int? PctVentilationExcessiveVolume { get; set; }
        public int? PctVentilationShallowVolume { get; set; }
        public float? StdDevVentilationVolume { get; set; }
    }

    public class HpCprStatistics
    {
        public int? HpCprVentilationsPerMinute { get; set; }
    }

    /// <summary>
    /// Unlike the other statistics, this value is not nullable, so within a present
    /// GeneralPauseStatistics an unreported pause reads 0.
    /// </summary>
    public class GeneralPauseStatistics
    {
        public int LongestPauseInSeconds { get; set; }
    }
}
