/*
 * Meets the suspend and resume subscription contract with empty methods, so on Android the
 * handlers passed in are never stored or called.
 */
using SkillReporter.Core.Services.ApplicationServices;
using System;

namespace SkillReporter.App.Droid.Services
{
    public class SuspendingService : ISuspendingService
    {
        public void SubscribeResumingEventHandler(Action handler) { }

        public void SubscribeSuspendingEventHandler(Action handler) { }

        public void UnsubscribeResumingEventHandler() { }

        public void UnsubscribeSuspendingEventHandler() { }
    }
}
