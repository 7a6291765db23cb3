/*
 * Extension method that passes any exception to CrashAnalyticsService.Instance.TrackError for
 * tracking.
 */
using System;
using SkillReporter.Core.Services.Analytics;

namespace SkillReporter.Core.Infrastructure {
    public static class AsyncErrorHandler {
        public static void HandleException(this Exception exception) {
            CrashAnalyticsService.Instance.TrackError(exception);
        }
    }
}
