/*
 * DateTime helpers that drop sub-second precision and rebuild a date through the Gregorian
 * calendar, both keeping the value's Kind.
 */
using System;
using System.Globalization;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Sub-millisecond ticks are dropped too, since the value is rebuilt from whole seconds.
        /// </summary>
        public static DateTime TrimMilliseconds(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0, dt.Kind);
        }

        public static DateTime ConvertToGregorianCalendar(this DateTime dateTime)
        {
            // This branch runs only when the current culture uses another calendar; otherwise the
            // input is returned unchanged.
            if (CultureInfo.CurrentCulture.Calendar.GetType() != typeof(GregorianCalendar))
            {
                var gregorian = new GregorianCalendar();
                return new DateTime(
                    gregorian.GetYear(dateTime),
                    gregorian.GetMonth(dateTime),
                    gregorian.GetDayOfMonth(dateTime),
                    0, 0, 0, dateTime.Kind).Add(dateTime.TimeOfDay);
            }

            return dateTime;
        }
    }
}
