using System;
using System.Globalization;
using Xamarin.Forms;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Converters
{
    /// <summary>
    /// The protocol's display name.
    /// </summary>
    public class ResuscitationProtocolToStringConverter : IValueConverter
    {
        /// <summary>
        /// Null or a value of another type gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is ResuscitationProtocolType protocol ? protocol.ToResources() : string.Empty;

        /// <summary>
        /// Display only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
