using System;
using System.Globalization;
using System.Linq;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// The race colour of a player, picked by the number a manikin name ends with ("Manikin 3" is
    /// the third colour); a name without a number gets a colour fixed by its letters.
    /// </summary>
    public class IndexToColorConverter : IValueConverter
    {
        private static readonly string[] PlayerColors = { "PersianRose", "VividCerulean", "SpanishOrange", "LavenderIndigo", "MagicPotion", "GreenPantone" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value?.ToString() ?? string.Empty;
            var digits = new string(name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            var index = digits.Length > 0 && int.TryParse(digits, out var number) ? number - 1 : name.Sum(c => c);
            return StyleHelper.GetColor(PlayerColors[Math.Abs(index) % PlayerColors.Length]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
