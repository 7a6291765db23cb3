/*
 * Boolean feature toggles; each one is off until set.
 */
namespace SkillReporter.Core.Models
{
    public class FeatureFlags
    {
        // AED
        public bool CprFeedbackEnable { get; set; }
        
        // App
        public bool IsForceUpdateEnabled { get; set; }

        public bool IsShockEnabled { get; set; }
    }
}
