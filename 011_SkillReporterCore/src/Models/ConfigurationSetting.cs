using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Models
{
    public class ConfigurationSetting {
        public bool IsLogInEnable { get; set; }
        public bool IsRQI { get; set; }
        public SubscriptionVersion SubscriptionVersion { get; set; }

        public string AndroidAppCenterIdDebug { get; set; }
        public string AndroidAppCenterIdRelease { get; set; }

        public string IOSAppCenterIdDebug { get; set; }
        public string IOSAppCenterIdRelease { get; set; }

        public string UWPAppCenterIdDebug { get; set; }
        public string UWPAppCenterIdRelease { get; set; }
    }
}
