/*
 * Forwards errors and named events to App Center's Crashes and Analytics, through a shared
 * instance or any directly constructed one. Each construction first sets crash reports to be sent
 * and enables both services.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace SkillReporter.Core.Services.Analytics
{
    // Inside the namespace, so that Analytics names App Center's class, not this namespace.
    using Microsoft.AppCenter.Analytics;

    public class CrashAnalyticsService : ICrashAnalyticsService
    {
        #region fields

        private static ICrashAnalyticsService instance;

        #endregion

        #region properties

        /// <summary>
        /// Created on first read and reused after that; nothing here resets it.
        /// </summary>
        public static ICrashAnalyticsService Instance => instance ?? (instance = new CrashAnalyticsService());

        #endregion

        #region constructors

        public CrashAnalyticsService()
        {
            Init();
        }

        #endregion

        #region methods

        public void TrackError(Exception ex) =>
            Crashes.TrackError(ex);

        public void TrackEvent(string eventName) =>
            Analytics.TrackEvent(eventName);

        /// <summary>
        /// Wraps the key and value in a one-entry property dictionary, e.g. ("Login", "role",
        /// "admin") sends one property role=admin.
        /// </summary>
        public void TrackEvent(string eventName, string key, string value) =>
            Analytics.TrackEvent(eventName, new Dictionary<string, string> { { key, value } });

        public void TrackEvent(string eventName, Dictionary<string, string> pairs) =>
            Analytics.TrackEvent(eventName, pairs);

        private void Init()
        {
            // Answers App Center's user-confirmation step with Send, so crash reports go out
            // without prompting.
            Crashes.NotifyUserConfirmation(UserConfirmation.Send);
            Analytics.SetEnabledAsync(true);
            Crashes.SetEnabledAsync(true);
        }

        #endregion
    }
}
