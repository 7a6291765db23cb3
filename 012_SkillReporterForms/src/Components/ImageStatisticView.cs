using System.Windows.Input;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// A statistic with its icon: the value above its title, and an info icon (running
    /// InfoCommand) while IsInfoVisible is set.
    /// </summary>
    public class ImageStatisticView : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(ImageStatisticView));
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(ImageStatisticView), Color.Default);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ImageStatisticView));
        /// <summary>
        /// Titles are grey unless a colour is given.
        /// </summary>
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(ImageStatisticView), Color.FromHex("#666666"));
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(ImageStatisticView));
        public static readonly BindableProperty InfoCommandProperty = BindableProperty.Create(nameof(InfoCommand), typeof(ICommand), typeof(ImageStatisticView));
        /// <summary>
        /// Hidden by default; while hidden, the info icon takes no space in the row.
        /// </summary>
        public static readonly BindableProperty IsInfoVisibleProperty = BindableProperty.Create(nameof(IsInfoVisible), typeof(bool), typeof(ImageStatisticView), false);

        public ImageStatisticView()
        {
            var image = new TintedCachedImage { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
            image.SetBinding(TintedCachedImage.SourceProperty, new Binding(nameof(Source), source: this));
            // The tint follows TintColor; Color.Default leaves it unset.
            image.SetBinding(TintedCachedImage.TintColorProperty, new Binding(nameof(TintColor), source: this));

            // The value is larger and bold and sits above its smaller title.
            var value = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
            value.SetBinding(Label.TextProperty, new Binding(nameof(Value), source: this));
            var title = new Label { FontSize = 12 };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.SetBinding(Label.TextColorProperty, new Binding(nameof(TitleColor), source: this));

            // The info icon has a fixed source and size and is not set by the caller.
            var info = new TintedCachedImage { HeightRequest = 20, WidthRequest = 20, VerticalOptions = LayoutOptions.Center, Source = "resource://SkillReporter.Forms.Resources.beta_info.svg" };
            info.SetBinding(IsVisibleProperty, new Binding(nameof(IsInfoVisible), source: this));
            var infoTap = new TapGestureRecognizer();
            // The tap runs InfoCommand; with no command bound, tapping does nothing.
            infoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(InfoCommand), source: this));
            info.GestureRecognizers.Add(infoTap);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                Children = { image, new StackLayout { Spacing = 0, Children = { value, title } }, info }
            };
        }

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Color TintColor { get => (Color)GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public ICommand InfoCommand { get => (ICommand)GetValue(InfoCommandProperty); set => SetValue(InfoCommandProperty, value); }
        public bool IsInfoVisible { get => (bool)GetValue(IsInfoVisibleProperty); set => SetValue(IsInfoVisibleProperty, value); }
    }
}
