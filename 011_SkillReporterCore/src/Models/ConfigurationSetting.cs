using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Models
{
    /// <summary>
    /// Environment settings. The back-end addresses and the analytics connection string may be
    /// missing, and their users supply their own values in that case.
    /// </summary>
    public class ConfigurationSetting {
        public bool IsLogInEnable { get; set; }
        public bool IsRQI { get; set; }
        public SubscriptionVersion SubscriptionVersion { get; set; }
        public bool IsPRIVIVIK { get; set; }

        // Addresses of the web back-end; ApiService falls back to its own when one is missing.
        public string LoginBaseApi { get; set; }
        public string ConnectBaseApi { get; set; }
        public string ApplicationVersionCheckBaseApi { get; set; }
        public string ApplicationVersionCheckBaseApiPRIVIVIK { get; set; }
        public string WorldClockApi { get; set; }
        // Event hub of the analytics events; AnalyticProvider falls back to its own when missing.
        public string AnalyticsConnectionString { get; set; }

        /// <summary>
        /// One App Center id per platform and build configuration. The six strings are independent,
        /// with no fallback between them here.
        /// </summary>
        public string AndroidAppCenterIdDebug { get; set; }
        public string AndroidAppCenterIdRelease { get; set; }

        public string IOSAppCenterIdDebug { get; set; }
        public string IOSAppCenterIdRelease { get; set; }

        public string UWPAppCenterIdDebug { get; set; }
        public string UWPAppCenterIdRelease { get; set; }
    }
}
