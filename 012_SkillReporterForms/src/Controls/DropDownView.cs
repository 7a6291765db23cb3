using System;
using System.Collections.ObjectModel;
using SkillReporter.Core.Models;
using Xamarin.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// A tap area that opens a list of SpinnerModel items; the platform renderer shows the list on
    /// ViewTapped and writes the chosen item to SelectedItem.
    /// </summary>
    public class DropDownView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(ObservableCollection<SpinnerModel>), typeof(DropDownView));

        /// <summary>
        /// Two-way by default, so a selection the renderer writes back reaches a bound view model
        /// without setting Mode on the binding.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(SpinnerModel), typeof(DropDownView), null, BindingMode.TwoWay);

        public static readonly BindableProperty TextFontProperty = BindableProperty.Create(nameof(TextFont), typeof(string), typeof(DropDownView));

        /// <summary>
        /// Text is 14 units until set.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(DropDownView), 14d);

        public event EventHandler ViewTapped;

        public DropDownView()
        {
            var tap = new TapGestureRecognizer();
            // The handler receives this view as sender and EventArgs.Empty; if nothing subscribes,
            // a tap does nothing.
            tap.Tapped += (sender, e) => ViewTapped?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }

        public ObservableCollection<SpinnerModel> ItemsSource
        {
            get => (ObservableCollection<SpinnerModel>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public SpinnerModel SelectedItem
        {
            get => (SpinnerModel)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string TextFont
        {
            get => (string)GetValue(TextFontProperty);
            set => SetValue(TextFontProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
    }
}
