using Zalrevel.Ble.ServiceDefinitions.Guideline;

namespace Zalrevel.Ble.Guidelines
{
    /// <summary>A resuscitation guideline on a device: who issued it and the limits it sets.</summary>
    public class Guideline
    {
        public GuidelinesDescription Description { get; set; }

        public GuidelineDetails Details { get; set; }
    }

    /// <summary>The limits of a guideline, one property per guideline characteristic field.</summary>
    public class GuidelineDetails
    {
        public byte CompressionDepthGuideline_LowerLimit { get; set; }
        public byte CompressionDepthGuideline_UpperLimit { get; set; }
        public bool CompressionDepthGuideline_DisableScorePenaltyOnToDeep { get; set; }
        public byte CompressionRateGuideline_LowerLimit { get; set; }
        public byte CompressionRateGuideline_UpperLimit { get; set; }
        public byte CompressionCountGuideline_NumberOfCompressionsPerCycleForSingleRescuerCpr { get; set; }
        public byte CompressionCountGuideline_NumberOfCompressionsPerCycleForTwoRescuerCpr { get; set; }
        public ushort CompressionCountGuideline_MinimumNumberOfCompressionsPerCycleForCompressionsOnly { get; set; }
        public byte CompressionInactivityGuideline_WarningFeedbackTimeoutInSeconds { get; set; }
        public byte CompressionInactivityGuideline_MinorAlertFeedbackTimeoutInSeconds { get; set; }
        public byte CompressionInactivityGuideline_ModerateAlertFeedbackTimeoutInSeconds { get; set; }
        public byte CompressionInactivityGuideline_HighAlertFeedbackTimeoutInSeconds { get; set; }
        public byte CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForSingleRescuerCpr { get; set; }
        public byte CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForTwoRescuerCpr { get; set; }
        public byte CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForCompressionsOnly { get; set; }
        public byte VentilationRateGuideline_LowerLimit { get; set; }
        public byte VentilationRateGuideline_UpperLimit { get; set; }
        public ushort VentilationVolumeGuideline_MinVentilationVolumeInMl { get; set; }
        public ushort VentilationVolumeGuideline_MaxVentilationVolumeInMl { get; set; }
        public byte VentilationCountGuideline_NumberOfVentilationsPerCycleForSingleRescuerCpr { get; set; }
        public byte VentilationCountGuideline_NumberOfVentilationsPerCycleForTwoRescuerCpr { get; set; }
        public ushort VentilationCountGuideline_MinimumNumberOfVentilationsForVentilationsOnly { get; set; }

        /// <summary>
        /// Copies every public property of GuidelineDetails by reflection, so a property added
        /// above is copied without editing this method. A property without a public setter would
        /// make SetValue throw. CompressionHandPosition is declared only on the subclass, so it is
        /// not copied and stays false.
        /// </summary>
        public CustomGuidelineDetails ToCustomGuidelineDetails()
        {
            var custom = new CustomGuidelineDetails();
            foreach (var property in typeof(GuidelineDetails).GetProperties())
                property.SetValue(custom, property.GetValue(this));
            return custom;
        }
    }

    /// <summary>Details a user sets up to activate as a custom guideline.</summary>
    public class CustomGuidelineDetails : GuidelineDetails
    {
        /// <summary>
        /// Not part of GuidelineDetails, so ToCustomGuidelineDetails never sets it; callers must
        /// set it themselves.
        /// </summary>
        public bool CompressionHandPosition { get; set; }
    }
}
