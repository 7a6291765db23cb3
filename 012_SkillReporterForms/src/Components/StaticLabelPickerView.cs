using System.Collections;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// An icon and a title that open a picker of ItemsSource when tapped; the chosen item goes to
    /// SelectedItem.
    /// </summary>
    public class StaticLabelPickerView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(StaticLabelPickerView));
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(StaticLabelPickerView), Color.Default);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(StaticLabelPickerView));
        public static readonly BindableProperty IsArrowVisibleProperty = BindableProperty.Create(nameof(IsArrowVisible), typeof(bool), typeof(StaticLabelPickerView), true);
        /// <summary>
        /// IList because that is the type Picker.ItemsSource takes.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(StaticLabelPickerView));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(StaticLabelPickerView), null, BindingMode.TwoWay);

        public StaticLabelPickerView()
        {
            var image = new TintedCachedImage { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
            image.SetBinding(TintedCachedImage.SourceProperty, new Binding(nameof(ImageSource), source: this));
            // TitleColor tints the icon as well as the title. With Color.Default the icon keeps
            // its own colours.
            image.SetBinding(TintedCachedImage.TintColorProperty, new Binding(nameof(TitleColor), source: this));

            var title = new Label { VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.SetBinding(Label.TextColorProperty, new Binding(nameof(TitleColor), source: this));

            // Rotation 90 turns the right-pointing arrow downward.
            var arrow = new TintedCachedImage { HeightRequest = 16, WidthRequest = 16, VerticalOptions = LayoutOptions.Center, Rotation = 90, Source = "resource://SkillReporter.Forms.Resources.arrow_right.svg" };
            arrow.SetBinding(IsVisibleProperty, new Binding(nameof(IsArrowVisible), source: this));

            // The picker stays invisible and takes no room in the stack. Only its selection dialog
            // is used.
            var picker = new Picker { IsVisible = false };
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
            // TwoWay so the item picked in the dialog reaches SelectedItem and its own binding.
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(nameof(SelectedItem), BindingMode.TwoWay, source: this));

            var tap = new TapGestureRecognizer();
            // The recogniser sits on the whole view, so a tap anywhere on icon, title or arrow
            // opens the picker.
            tap.Tapped += (sender, e) => picker.Focus();
            GestureRecognizers.Add(tap);

            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 6, Children = { image, title, arrow, picker } };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public string ImageSource { get => (string)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public bool IsArrowVisible { get => (bool)GetValue(IsArrowVisibleProperty); set => SetValue(IsArrowVisibleProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    }
}
