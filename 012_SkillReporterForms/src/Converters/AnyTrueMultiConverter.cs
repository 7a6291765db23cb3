using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// True when any of the bound values is true.
    /// </summary>
    public class AnyTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values?.Any(v => v is bool b && b) == true;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
