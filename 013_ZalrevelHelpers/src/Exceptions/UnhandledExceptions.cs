using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Zalrevel.Helpers.Exceptions
{
    /// <summary>Passes on every exception thrown in the process (AppDomain.FirstChanceException).</summary>
    public static class CurrentDomainFirstChanceException
    {
        /// <summary>
        /// Holds the subscribers; the domain event is attached when the first one is added.
        /// </summary>
        private static EventHandler<Exception> _received;

        public static event EventHandler<Exception> Received
        {
            add
            {
                // Attaching only while no subscriber exists keeps each exception from being passed
                // on more than once.
                if (_received == null)
                    AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
                _received += value;
            }
            remove => _received -= value;
        }

        /// <summary>
        /// Fires for every thrown exception, including ones that are caught later, so handlers run
        /// often.
        /// </summary>
        private static void OnFirstChanceException(object sender, FirstChanceExceptionEventArgs e) => _received?.Invoke(sender, e.Exception);
    }

    /// <summary>Passes on the exceptions of faulted tasks nobody observed (TaskScheduler.UnobservedTaskException).</summary>
    public static class TaskSchedulerUnobservedTaskException
    {
        private static EventHandler<Exception> _received;

        public static event EventHandler<Exception> Received
        {
            add
            {
                // Attaching only while no subscriber exists keeps each exception from being passed
                // on more than once.
                if (_received == null)
                    TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
                _received += value;
            }
            remove => _received -= value;
        }

        /// <summary>
        /// Raised when a faulted task nobody awaited is collected, so it comes late and on the
        /// finalizer thread.
        /// </summary>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) => _received?.Invoke(sender, e.Exception);
    }
}
