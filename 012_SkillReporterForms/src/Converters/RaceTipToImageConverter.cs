using System;
using System.Globalization;
using SkillReporter.Core.Models.Race;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// The icon of a race tip as a "resource://" source; no tip has no icon.
    /// </summary>
    public class RaceTipToImageConverter : IValueConverter
    {
        /// <summary>
        /// The paths follow the same resource folder as the improvement tip icons.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a RaceTipType becomes null here and takes the default.
            switch (value as RaceTipType?)
            {
                case RaceTipType.AimForCompression:
                    return "resource://SkillReporter.Forms.Resources.heart_chest_compression.svg";
                case RaceTipType.ReleaseCompletely:
                    return "resource://SkillReporter.Forms.Resources.hand_position.svg";
                case RaceTipType.Ventilate:
                    return "resource://SkillReporter.Forms.Resources.lungs.svg";
                case RaceTipType.Depth:
                    return "resource://SkillReporter.Forms.Resources.compression_stack.svg";
                case RaceTipType.HandsInTime:
                    return "resource://SkillReporter.Forms.Resources.clock.svg";
                case RaceTipType.Protocol:
                    return "resource://SkillReporter.Forms.Resources.cpr.svg";
                // An empty source shows no image, so no tip and unknown tips leave the icon blank.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
