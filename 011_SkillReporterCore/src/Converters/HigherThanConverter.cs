using System;
using System.Globalization;
using Xamarin.Forms;

namespace SkillReporter.Core.Converters
{
    /// <summary>
    /// True when the value is higher than the parameter.
    /// </summary>
    public class HigherThanConverter : IValueConverter
    {
        /// <summary>
        /// Null counts as 0 on either side; strings parse with invariant culture, so "2.5" works
        /// but "2,5" does not.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => System.Convert.ToDouble(value ?? 0d, CultureInfo.InvariantCulture) > System.Convert.ToDouble(parameter ?? 0d, CultureInfo.InvariantCulture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
