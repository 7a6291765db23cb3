/*
 * Holds guideline limits for compression, ventilation and both rates. The four Limits start as new
 * instances, so they are non-null unless a caller assigns null. CompressionInactivity starts as
 * null.
 */
using Zalrevel.Ble.ServiceDefinitions.Guideline;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;

namespace SkillReporter.Core.Models.Training
{
    public class LimitsSettingsModel
    {
        public Limits CompressionLimits { get; set; } = new Limits();
        public Limits VentilationLimits { get; set; } = new Limits();
        public Limits CompressionRateLimits { get; set; } = new Limits();
        public Limits VentilationRateLimits { get; set; } = new Limits();
        public CompressionInactivityGuideline CompressionInactivity { get; set; }
        public bool DisableScorePenaltyOnToDeep { get; set; }
    }
}
