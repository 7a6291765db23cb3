using System;
using System.Globalization;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Enums;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// The text colour of a menu entry by its icon: red for Cross (disconnect), primary for
    /// Update, dark grey otherwise.
    /// </summary>
    public class SpinnerColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as SpinnerItemType?)
            {
                case SpinnerItemType.Cross:
                    return StyleHelper.GetColor("Red");
                case SpinnerItemType.Update:
                    return StyleHelper.GetColor("Primary");
                default:
                    return StyleHelper.GetColor("DarkGray");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
