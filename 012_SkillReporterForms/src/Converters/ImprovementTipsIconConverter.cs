using System;
using System.Globalization;
using SkillReporter.Core.Models.Enums;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// The icon of an improvement tip: a "resource://" source for the views, or with parameter
    /// true the bare file name the Skia drawing loads.
    /// </summary>
    public class ImprovementTipsIconConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed bool true as parameter gives the bare name; false, null or the string
        /// "True" from XAML all give the resource path.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an SKNGHintType arrives as null and falls to the default icon.
            var fileName = GetFileName(value as SKNGHintType?);
            // The resource path expects the file to be an embedded resource in the
            // SkillReporter.Forms.Resources folder.
            return parameter is bool isBareName && isBareName ? fileName : $"resource://SkillReporter.Forms.Resources.{fileName}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        private static string GetFileName(SKNGHintType? type)
        {
            // Several hints share one icon; any hint not listed here, and null, gets the generic
            // tips icon.
            switch (type)
            {
                case SKNGHintType.Good:
                    return "good_check.svg";
                case SKNGHintType.IncompleteRelease:
                    return "heart_chest_compression.svg";
                case SKNGHintType.CompressDeeper:
                case SKNGHintType.CompressionTooDeep:
                    return "compression_stack.svg";
                case SKNGHintType.FlowFraction:
                    return "pause_time.svg";
                case SKNGHintType.WrongHandPosition:
                    return "hand_position.svg";
                case SKNGHintType.LowCompressionRate:
                    return "average_rate_slow.svg";
                case SKNGHintType.CompressionRateHigh:
                    return "average_rate_fast.svg";
                case SKNGHintType.CompressionLowAndHighRate:
                    return "average_rate_inactive.svg";
                case SKNGHintType.CompressionCycles:
                case SKNGHintType.VentilationCycles:
                    return "average_cycle.svg";
                case SKNGHintType.VentilationVolumeTooMuch:
                case SKNGHintType.VentilationVolumeTooLittle:
                case SKNGHintType.VentilationLowAndRateHigh:
                case SKNGHintType.VentilationRateHigh:
                case SKNGHintType.VentilationRateLow:
                case SKNGHintType.PreVentsTooFewScoreReduction:
                case SKNGHintType.PreVentsTooManyScoreReduction:
                case SKNGHintType.SlowInflationTime:
                case SKNGHintType.FastInflationTime:
                    return "lungs.svg";
                // Changing this name changes the icon of every unlisted hint.
                default:
                    return "improvement_tips.svg";
            }
        }
    }
}
