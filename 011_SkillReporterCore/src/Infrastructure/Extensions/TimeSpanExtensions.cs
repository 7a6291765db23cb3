/*
 * Formats a duration as mm:ss below one hour and as total minutes:seconds from one hour up, e.g.
 * 1h 5m 3s gives 65:03.
 */
using System;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class TimeSpanExtensions
    {
        public static string ToStringDuration(this TimeSpan time)
        {
            return time.TotalHours < 1
                ? time.ToString("mm\\:ss")
                : $"{(int) time.TotalMinutes:00}:{time.Seconds:00}";
        }
    }
}
