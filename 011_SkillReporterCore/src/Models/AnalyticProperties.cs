/*
 * Plain settable properties describing the running application for analytics events: its name,
 * namespace, online flag, session id, version and event data schema.
 */
namespace SkillReporter.Core.Models
{
    // ReSharper disable once InconsistentNaming
    internal class AnalyticProperties
    {
        public string ApplicationName { get; set; }

        public string ApplicationNamespace { get; set; }

        public bool ApplicationOnline { get; set; }

        public string ApplicationSessionId { get; set; }

        public string ApplicationVersion { get; set; }

        public string EventDataSchema { get; set; }
    }
}
