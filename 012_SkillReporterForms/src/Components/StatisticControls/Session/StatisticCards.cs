using System;
using System.Globalization;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;
using AppResources = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Forms.Components.StatisticControls.Session
{
    /// <summary>
    /// What the session statistic cards share: the "no data" cover shown while the card's
    /// availability flag is false.
    /// </summary>
    internal static class StatisticCards
    {
        /// <summary>
        /// isDataAvailablePath names a bool property on owner. Pass it with nameof so a rename
        /// cannot break the binding silently.
        /// </summary>
        public static View WithNoDataCover(View card, BindableObject owner, string isDataAvailablePath)
        {
            // The 48 top margin leaves the top of the card uncovered. The 1 on the other sides
            // keeps the card's border showing.
            var cover = new Frame
            {
                BackgroundColor = Color.White,
                HasShadow = false,
                Margin = new Thickness(1, 48, 1, 1),
                Content = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = AppResources.StatisticVentilationView_No_Data,
                    Style = StyleHelper.GetStyle("MicroFontStyle"),
                    TextColor = StyleHelper.GetColor("DarkGray")
                }
            };
            // The cover shows whenever the flag is not true, including a null or non-bool value.
            cover.SetBinding(VisualElement.IsVisibleProperty, new Binding(isDataAvailablePath, source: owner, converter: new NotConverter()));
            // The cover is added after the card in the same cell, so it is drawn on top.
            return new Grid { Children = { card, cover } };
        }
    }

    internal class NotConverter : IValueConverter
    {
        /// <summary>
        /// Anything other than true becomes true. ConvertBack follows the same rule.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}
