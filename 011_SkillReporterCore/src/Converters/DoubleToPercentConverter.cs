using System;
using System.Globalization;
using Xamarin.Forms;

namespace SkillReporter.Core.Converters
{
    /// <summary>
    /// Shows a number as a whole percentage, e.g. 87.4 as "87%".
    /// </summary>
    public class DoubleToPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => $"{System.Convert.ToDouble(value ?? 0d, CultureInfo.InvariantCulture):0}%";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
