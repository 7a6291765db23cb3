using System;
using System.Globalization;
using MvvmCross;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Settings;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// The unit of the depths shown, from the user's settings ("in" for inches, otherwise "mm");
    /// the bound value is not used.
    /// </summary>
    public class DepthUnitsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Mvx.IoCProvider.Resolve<ISettingService>().DepthUnits == DepthUnits.Inches ? "in" : "mm";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
