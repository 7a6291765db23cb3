using System;
using System.Globalization;
using Xamarin.Forms;

namespace SkillReporter.Core.Converters
{
    /// <summary>
    /// True when the bound enum value equals the parameter.
    /// </summary>
    public class EnumEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
