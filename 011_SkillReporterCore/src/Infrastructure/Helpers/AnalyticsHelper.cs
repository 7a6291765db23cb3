namespace SkillReporter.Core.Infrastructure.Helpers
{
    public static class AnalyticsHelper
    {
        /// <summary>
        /// E.g. 150 seconds divided by this is 2.5 minutes.
        /// </summary>
        public const int SecondsInMinute = 60;
    }
}
