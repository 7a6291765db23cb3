using System;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Converters
{
    /// <summary>
    /// Shows a depth in millimetres in the user's depth units, e.g. 50 mm as "50" or as "2.0"
    /// inches; converting back gives millimetres.
    /// </summary>
    public class MmToDepthUnitsTwoWayConverter : IValueConverter
    {
        private const double MillimetersPerInch = 25.4;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input is read with invariant culture but shown in the current one.
            var millimeters = System.Convert.ToDouble(value ?? 0d, CultureInfo.InvariantCulture);

            return IsInches()
                ? (millimeters / MillimetersPerInch).ToString("0.0", CultureInfo.CurrentCulture)
                : millimeters.ToString("0", CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses with current culture, matching the text Convert produced, e.g. "2,0" in a
            // comma locale.
            var depth = System.Convert.ToDouble(value ?? 0d, CultureInfo.CurrentCulture);

            // Display rounds, so 50 mm shown as 2.0 inches comes back as 50.8 mm.
            return IsInches() ? depth * MillimetersPerInch : depth;
        }

        private static bool IsInches()
            => Mvx.IoCProvider.TryResolve(out ISettingService settingService) && settingService.DepthUnits.GetValue() == DepthUnits.Inches;
    }
}
