/*
 * Reduces several bound values to one boolean that is true only if every entry is a boxed true, so
 * an empty array gives true; ConvertBack can only push true back to every source.
 */
using System;
using System.Globalization;
using System.Linq;

using Xamarin.Forms;

namespace SkillReporter.Core.Converters
{
    public class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array, or a target type that cannot hold a bool, gives false rather than
            // true.
            if (values == null || !targetType.IsAssignableFrom(typeof(bool)))
                return false;

            foreach (var value in values)
            {
                var b = value is bool ? (bool)value : false;
                if (b == false)
                    return false;
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            var b = value is bool ? (bool)value : (bool?)null;
            if (b == null || targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
                return null;

            return b == true ? targetTypes.Select(t => (object)true).ToArray() : null;
        }
    }
}
