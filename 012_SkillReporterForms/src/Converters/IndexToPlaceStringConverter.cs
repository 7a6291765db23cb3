using System;
using System.Globalization;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// A winning place as text ("1st", "2nd", "3rd", "4th", ...); place 0 (not placed) is empty.
    /// </summary>
    public class IndexToPlaceStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as 0; a string is parsed with the invariant culture.
            var place = System.Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture);
            if (place <= 0)
            {
                return string.Empty;
            }

            // 11, 12 and 13 end in "th" despite their last digit: 11 gives "11th", 21 "21st", 112
            // "112th".
            var suffix = (place % 100) is 11 or 12 or 13 ? "th" : (place % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
            return $"{place}{suffix}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
