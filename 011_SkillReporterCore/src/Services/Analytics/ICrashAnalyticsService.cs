/*
 * Sends named events, with one key-value pair, a dictionary of pairs or neither, and reports
 * exceptions.
 */
using System;
using System.Collections.Generic;

namespace SkillReporter.Core.Services.Analytics
{
    public interface ICrashAnalyticsService
    {
        void TrackEvent(string eventName);

        void TrackEvent(string eventName, string key, string value);

        void TrackEvent(string eventName, Dictionary<string, string> pairs);

        void TrackError(Exception ex);
    }
}
