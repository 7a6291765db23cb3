namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.Guidelines
{
    /// <summary>
    /// The guidelines the manikin scored the session by; a guideline the manikin did not report
    /// stays null.
    /// </summary>
    public class Guidelines
    {
        public CompressionCountGuideline CompressionCountGuideline { get; set; }
        public CompressionDepthGuideline CompressionDepthGuideline { get; set; }
        public CompressionDetectionGuideline CompressionDetectionGuideline { get; set; }
        public CompressionInactivityGuideline CompressionInactivityGuideline { get; set; }
        public CompressionRateGuideline CompressionRateGuideline { get; set; }
        public CompressionReleaseGuideline CompressionReleaseGuideline { get; set; }
        public GuidelinesDescription GuidelinesDescription { get; set; }
        public PreVentilationGuideline PreVentilationGuideline { get; set; }
        public VentilationCountGuideline VentilationCountGuideline { get; set; }
        public VentilationInflationTimeGuideline VentilationInflationTimeGuideline { get; set; }
        public VentilationRateGuideline VentilationRateGuideline { get; set; }
        public VentilationVolumeGuideline VentilationVolumeGuideline { get; set; }
    }

    /// <summary>
    /// One count per rescue mode; each reads 0 when unset.
    /// </summary>
    public class CompressionCountGuideline
    {
        public int MinimumNumberOfCompressionsPerCycleForCompressionsOnly { get; set; }
        public int NumberOfCompressionsPerCycleForSingleRescuerCpr { get; set; }
        public int NumberOfCompressionsPerCycleForTwoRescuerCpr { get; set; }
    }

    /// <summary>
    /// Limits are whole numbers with no unit stated. DisableScorePenaltyOnToDeep reads false unless
    /// set.
    /// </summary>
    public class CompressionDepthGuideline
    {
        public bool DisableScorePenaltyOnToDeep { get; set; }
        public int LowerLimit { get; set; }
        public int UpperLimit { get; set; }
    }

    public class CompressionDetectionGuideline
    {
        public int MinDepthForCompressionDetection { get; set; }
        public int MinimumForceForCompressionDetection { get; set; }
    }

    /// <summary>
    /// Timeouts are in seconds. Flow-time percentages are whole numbers, one per rescue mode.
    /// </summary>
    public class CompressionInactivityGuideline
    {
        public int HighAlertFeedbackTimeoutInSeconds { get; set; }
        public int MinimumAcceptedFlowTimePercentageForCompressionsOnly { get; set; }
        public int MinimumAcceptedFlowTimePercentageForSingleRescuerCpr { get; set; }
        public int MinimumAcceptedFlowTimePercentageForTwoRescuerCpr { get; set; }
        public int MinorAlertFeedbackTimeoutInSeconds { get; set; }
        public int ModerateAlertFeedbackTimeoutInSeconds { get; set; }
        public int WarningFeedbackTimeoutInSeconds { get; set; }
    }

    public class CompressionRateGuideline
    {
        public int LowerLimit { get; set; }
        public int UpperLimit { get; set; }
    }

    public class CompressionReleaseGuideline
    {
        public int AcceptableReleaseDepth { get; set; }
        public int AcceptableReleaseForce { get; set; }
    }

    /// <summary>
    /// The modified date is three separate ints rather than a DateTime; each reads 0 when unset.
    /// </summary>
    public class GuidelinesDescription
    {
        public string GeographicRegion { get; set; }
        public bool IsUserDefined { get; set; }
        public int ModifiedDay { get; set; }
        public int ModifiedMonth { get; set; }
        public int ModifiedYear { get; set; }
        public int Number { get; set; }
        public string Organization { get; set; }
        public string PatientAgeType { get; set; }
        public int Year { get; set; }
    }

    /// <summary>
    /// PreVentilationsUsage is a plain int, separate from the minimum and maximum counts.
    /// </summary>
    public class PreVentilationGuideline
    {
        public int MaximumNumber { get; set; }
        public int MinimumNumber { get; set; }
        public int PreVentilationsUsage { get; set; }
    }

    public class VentilationCountGuideline
    {
        public int MinimumNumberOfVentilationsForVentilationsOnly { get; set; }
        public int NumberOfVentilationsPerCycleForSingleRescuerCpr { get; set; }
        public int NumberOfVentilationsPerCycleForTwoRescuerCpr { get; set; }
    }

    /// <summary>
    /// Whole-number limits with no unit stated.
    /// </summary>
    public class VentilationInflationTimeGuideline
    {
        public int LowerLimit { get; set; }
        public int UpperLimit { get; set; }
    }

    public class VentilationRateGuideline
    {
        public int LowerLimit { get; set; }
        public int UpperLimit { get; set; }
    }

    public class VentilationVolumeGuideline
    {
        /// <summary>
        /// Volumes are millilitres; both read 0 when unset.
        /// </summary>
        public int MaxVentilationVolumeInMl { get; set; }
        public int MinVentilationVolumeInMl { get; set; }
    }
}
