using System;
using System.Globalization;
using Xamarin.Forms;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Converters
{
    /// <summary>
    /// The guideline's display name.
    /// </summary>
    public class GuidelineTypeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Null or a value of another type gives an empty string rather than throwing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is GuidelineType guideline ? guideline.ToResources() : string.Empty;

        /// <summary>
        /// Display only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
