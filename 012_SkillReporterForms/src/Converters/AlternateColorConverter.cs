using System;
using System.Collections;
using System.Globalization;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;

namespace SkillReporter.Forms.Converters
{
    /// <summary>
    /// Row background of a list: the item's place in the items source of the list given as
    /// parameter picks white for even rows and Neutrals for odd ones.
    /// </summary>
    public class AlternateColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = parameter is ItemsView itemsView ? itemsView.ItemsSource as IList : parameter is BindableObject layout ? BindableLayout.GetItemsSource(layout) as IList : null;
            var index = items?.IndexOf(value) ?? 0;
            return index % 2 == 0 ? Color.White : StyleHelper.GetColor("Neutrals");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
