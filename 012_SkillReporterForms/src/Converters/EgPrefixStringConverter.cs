using System;
using System.Globalization;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// Turns an example value into a placeholder: "jane@company.example" gives
    /// "e.g. jane@company.example".
    /// </summary>
    public class EgPrefixStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => $"e.g. {value}";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
