/*
 * Registers Action callbacks for app resuming and suspending; the unsubscribe methods take no
 * handler argument.
 */
using System;

namespace SkillReporter.Core.Services.ApplicationServices
{
    public interface ISuspendingService
    {
        void SubscribeResumingEventHandler(Action handler);

        void UnsubscribeResumingEventHandler();

        void SubscribeSuspendingEventHandler(Action handler);

        void UnsubscribeSuspendingEventHandler();
    }
}
