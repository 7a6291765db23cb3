using System;
using System.Globalization;
using SkillReporter.Core.Models.Race;
using Xamarin.Forms;
using AppResources = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// The text of a race tip; no tip has no text.
    /// </summary>
    public class RaceTipToTextConverter : IValueConverter
    {
        /// <summary>
        /// The texts come from the localized resources, so they follow the app's current language.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a RaceTipType becomes null here and takes the default.
            switch (value as RaceTipType?)
            {
                case RaceTipType.AimForCompression:
                    return AppResources.Hints_Compression_Rate;
                case RaceTipType.ReleaseCompletely:
                    return AppResources.Hints_Compression_Recoil;
                case RaceTipType.Ventilate:
                    return AppResources.Hints_Ventilation_Volume;
                case RaceTipType.Depth:
                    return AppResources.Hints_Compression_Depth;
                case RaceTipType.HandsInTime:
                    return AppResources.PlayersView_Hands_In_Time;
                case RaceTipType.Protocol:
                    return AppResources.Hints_CPR_Cycle;
                // Empty text rather than null keeps the label's binding on a string.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
