using System;
using System.Globalization;
using Xamarin.Forms;
using SkillReporter.Core.Infrastructure.Extensions;

namespace SkillReporter.Core.Converters
{
    /// <summary>
    /// Shows a duration as minutes and seconds, e.g. "02:30".
    /// </summary>
    public class DurationConverter : IValueConverter
    {
        /// <summary>
        /// Anything but a TimeSpan, null included, shows as an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is TimeSpan time ? time.ToStringDuration() : string.Empty;

        /// <summary>
        /// One-way only; writing back through a binding throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
