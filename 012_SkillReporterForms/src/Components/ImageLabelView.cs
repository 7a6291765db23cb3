using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// An icon followed by a one-line label.
    /// </summary>
    public class ImageLabelView : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(ImageLabelView));
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ImageLabelView));
        /// <summary>
        /// Bound straight to the label's text colour.
        /// </summary>
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(ImageLabelView), Color.Default);
        public static readonly BindableProperty TitleStyleProperty = BindableProperty.Create(nameof(TitleStyle), typeof(Style), typeof(ImageLabelView));
        /// <summary>
        /// An int, unlike the double sizes of the other icon components; both sides default to 24.
        /// </summary>
        public static readonly BindableProperty HeightRequestImageProperty = BindableProperty.Create(nameof(HeightRequestImage), typeof(int), typeof(ImageLabelView), 24);
        public static readonly BindableProperty WidthRequestImageProperty = BindableProperty.Create(nameof(WidthRequestImage), typeof(int), typeof(ImageLabelView), 24);

        public ImageLabelView()
        {
            var image = new TintedCachedImage { VerticalOptions = LayoutOptions.Center };
            image.SetBinding(TintedCachedImage.SourceProperty, new Binding(nameof(Source), source: this));
            image.SetBinding(HeightRequestProperty, new Binding(nameof(HeightRequestImage), source: this));
            image.SetBinding(WidthRequestProperty, new Binding(nameof(WidthRequestImage), source: this));

            // One line only; a longer title is not wrapped.
            var label = new Label { VerticalOptions = LayoutOptions.Center, MaxLines = 1 };
            label.SetBinding(StyleProperty, new Binding(nameof(TitleStyle), source: this));
            label.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TitleColor), source: this));

            // Icon and label sit side by side, 8 apart.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8, Children = { image, label } };
        }

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public Style TitleStyle { get => (Style)GetValue(TitleStyleProperty); set => SetValue(TitleStyleProperty, value); }
        public int HeightRequestImage { get => (int)GetValue(HeightRequestImageProperty); set => SetValue(HeightRequestImageProperty, value); }
        public int WidthRequestImage { get => (int)GetValue(WidthRequestImageProperty); set => SetValue(WidthRequestImageProperty, value); }
    }
}
