/*
 * Lets callers start a task without awaiting it while still reporting failures: a continuation
 * runs only when the task faults and sends one exception to crash analytics.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using SkillReporter.Core.Services.Analytics;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class TaskExtensions
    {
        public static void Forget(this Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            task.ContinueWith(t =>
            {
                object exception = null;
                if (t.IsFaulted)
                {
                    exception = t.Exception;
                    // A faulted task's AggregateException is unwrapped to its first inner
                    // exception, or to InnerException when that list is empty.
                    CrashAnalyticsService.Instance.TrackError(t.Exception.InnerExceptions?.FirstOrDefault() ?? t.Exception.InnerException);
                }
                return exception;
            }, TaskContinuationOptions.OnlyOnFaulted).ConfigureAwait(false);
        }
    }
}
