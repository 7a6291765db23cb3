using System;
using System.Globalization;
using Xamarin.Forms;

namespace SkillReporter.Core.Converters
{
    /// <summary>
    /// True when the value is set: not null, not an empty text and not a zero duration.
    /// </summary>
    public class ValueToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
        {
            null => false,
            string text => !string.IsNullOrEmpty(text),
            TimeSpan time => time != TimeSpan.Zero,
            _ => true
        };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
