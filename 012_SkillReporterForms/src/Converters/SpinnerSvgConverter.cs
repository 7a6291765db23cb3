using System;
using System.Globalization;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Forms.Infrastructure.Helpers;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// The icon of a menu entry (SpinnerModel.IconType) as a loaded SVG; None has no icon.
    /// </summary>
    public class SpinnerSvgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a SpinnerItemType becomes null here.
            switch (value as SpinnerItemType?)
            {
                case SpinnerItemType.Info:
                    return SkiaHelper.LoadSvg("beta_info.svg");
                case SpinnerItemType.Edit:
                    return SkiaHelper.LoadSvg("pencil.svg");
                case SpinnerItemType.Update:
                    return SkiaHelper.LoadSvg("download.svg");
                case SpinnerItemType.Cross:
                    return SkiaHelper.LoadSvg("cross.svg");
                // None, null and unknown types give null, so the entry shows no icon.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
