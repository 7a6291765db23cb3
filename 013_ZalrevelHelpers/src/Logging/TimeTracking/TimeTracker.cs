using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Zalrevel.Helpers.Logging.TimeTracking
{
    /// <summary>
    /// Written in the "TimeTracking" category at Trace, so the timing appears only if that category
    /// is flagged Trace.
    /// </summary>
    public static class TimeTrackingExtensions
    {
        /// <summary>Measures until disposed, then logs the elapsed time at Trace level.</summary>
        public static IDisposable TimeTracker(this object o, [CallerMemberName] string methodName = null)
            => new Tracker($"{o.GetType().Name}.{methodName}");

        private sealed class Tracker : IDisposable
        {
            private readonly string _source;
            /// <summary>
            /// Starts when TimeTracker is called, so the time covers everything up to Dispose, e.g.
            /// the end of a using block.
            /// </summary>
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public Tracker(string source) => _source = source;

            public void Dispose() => Logger.Log(LogLevel.Trace, "TimeTracking", _source, $"{_stopwatch.Elapsed.TotalMilliseconds:0.###} ms");
        }
    }
}
