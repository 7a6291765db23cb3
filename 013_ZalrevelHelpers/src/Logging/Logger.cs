using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zalrevel.Helpers.Logging
{
    /// <summary>
    /// The order matters: an entry is written when its level is at least the category's minimum.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Info,
        Warning,
        Error,
    }

    /// <summary>Marks a type whose instances log through the Trace / Info / Warn / Error extensions.</summary>
    public interface ILoggableObject
    {
    }

    /// <summary>
    /// Lowest level written per category; a category without a flag writes from Info up.
    /// </summary>
    public static class Flags
    {
        /// <summary>
        /// Concurrent, so flags may be set while other threads log.
        /// </summary>
        internal static readonly ConcurrentDictionary<string, LogLevel> Levels = new ConcurrentDictionary<string, LogLevel>();

        /// <summary>
        /// Given flags are added or overwritten; categories not in the dictionary keep their
        /// current flag.
        /// </summary>
        public static void SetFlags(IDictionary<string, LogLevel> flags)
        {
            foreach (var flag in flags)
                Levels[flag.Key] = flag.Value;
        }
    }

    /// <summary>Writes one plain line per entry to the console.</summary>
    public static class Logger
    {
        /// <summary>
        /// These log with the calling method's name as the source.
        /// </summary>
        public static void Info(string message, string category = null, [CallerMemberName] string methodName = null)
            => Log(LogLevel.Info, category, methodName, message);

        public static void Error(string message, string category = null, [CallerMemberName] string methodName = null)
            => Log(LogLevel.Error, category, methodName, message);

        internal static void Log(LogLevel level, string category, string source, string message, Exception exception = null)
        {
            // No category or an unflagged one uses Info, so Trace entries are dropped unless their
            // category is flagged Trace.
            var minimum = category != null && Flags.Levels.TryGetValue(category, out var flag) ? flag : LogLevel.Info;
            if (level < minimum)
                return;
            // Local time to the millisecond; a missing category shows as "-", and an exception is
            // appended with its full text.
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {category ?? "-"} | {source} | {message}{(exception == null ? "" : " | " + exception)}");
        }
    }

    /// <summary>
    /// The source is written as TypeName.Method of the logging instance.
    /// </summary>
    public static class LoggableObjectExtensions
    {
        public static void Trace(this ILoggableObject o, string message, string category = null, [CallerMemberName] string methodName = null)
            => Logger.Log(LogLevel.Trace, category, $"{o.GetType().Name}.{methodName}", message);

        public static void Info(this ILoggableObject o, string message, string category = null, [CallerMemberName] string methodName = null)
            => Logger.Log(LogLevel.Info, category, $"{o.GetType().Name}.{methodName}", message);

        public static void Warn(this ILoggableObject o, string message, string category = null, Exception exception = null, [CallerMemberName] string methodName = null)
            => Logger.Log(LogLevel.Warning, category, $"{o.GetType().Name}.{methodName}", message, exception);

        public static void Error(this ILoggableObject o, string message, string category = null, [CallerMemberName] string methodName = null)
            => Logger.Log(LogLevel.Error, category, $"{o.GetType().Name}.{methodName}", message);

        /// <summary>
        /// These overloads log without a category, so they always use the Info minimum and are
        /// always written.
        /// </summary>
        public static void Error(this ILoggableObject o, string message, Exception exception, [CallerMemberName] string methodName = null)
            => Logger.Log(LogLevel.Error, null, $"{o.GetType().Name}.{methodName}", message, exception);

        /// <summary>
        /// The exception's message is the logged text.
        /// </summary>
        public static void Error(this ILoggableObject o, Exception exception, [CallerMemberName] string methodName = null)
            => Logger.Log(LogLevel.Error, null, $"{o.GetType().Name}.{methodName}", exception.Message, exception);
    }
}
