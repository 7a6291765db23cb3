using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// One improvement tip: its icon (green when the tip is praise, orange otherwise), title and
    /// description, side by side or stacked as Orientation says.
    /// </summary>
    public class NotificationHint : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(NotificationHint));
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(NotificationHint));
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(NotificationHint));
        public static readonly BindableProperty DescriptionFontSizeProperty = BindableProperty.Create(nameof(DescriptionFontSize), typeof(double), typeof(NotificationHint), 14d);
        /// <summary>
        /// Only the icon tint depends on IsGood. Title and description keep their colours.
        /// </summary>
        public static readonly BindableProperty IsGoodProperty = BindableProperty.Create(nameof(IsGood), typeof(bool), typeof(NotificationHint), false, propertyChanged: (b, o, n) => ((NotificationHint)b).UpdateColor());
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(NotificationHint), StackOrientation.Horizontal);
        public static readonly BindableProperty PaddingContentProperty = BindableProperty.Create(nameof(PaddingContent), typeof(Thickness), typeof(NotificationHint), default(Thickness));

        /// <summary>
        /// Kept as a field because UpdateColor retints it whenever IsGood changes.
        /// </summary>
        private readonly TintedCachedImage image;

        public NotificationHint()
        {
            // Start keeps the icon level with the title when the description wraps to several
            // lines in the horizontal layout.
            image = new TintedCachedImage { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Start };
            image.SetBinding(TintedCachedImage.SourceProperty, new Binding(nameof(ImageSource), source: this));

            var title = new Label { Style = StyleHelper.GetStyle("BoldBaseFontStyle") };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            var description = new Label { TextColor = StyleHelper.GetColor("DarkGray") };
            description.SetBinding(Label.TextProperty, new Binding(nameof(Description), source: this));
            description.SetBinding(Label.FontSizeProperty, new Binding(nameof(DescriptionFontSize), source: this));

            // The nested stack keeps title and description together, so Orientation only moves the
            // text block beside or below the icon.
            var layout = new StackLayout { Spacing = 8, Children = { image, new StackLayout { Spacing = 4, Children = { title, description } } } };
            layout.SetBinding(StackLayout.OrientationProperty, new Binding(nameof(Orientation), source: this));
            // Pads inside the stack. This is separate from the ContentView's own Padding.
            layout.SetBinding(Xamarin.Forms.Layout.PaddingProperty, new Binding(nameof(PaddingContent), source: this));
            Content = layout;
            // IsGood's callback does not fire for its default of false. The first tint must be set
            // here, after the image exists.
            UpdateColor();
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string ImageSource { get => (string)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
        public double DescriptionFontSize { get => (double)GetValue(DescriptionFontSizeProperty); set => SetValue(DescriptionFontSizeProperty, value); }
        public bool IsGood { get => (bool)GetValue(IsGoodProperty); set => SetValue(IsGoodProperty, value); }
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public Thickness PaddingContent { get => (Thickness)GetValue(PaddingContentProperty); set => SetValue(PaddingContentProperty, value); }

        private void UpdateColor() => image.TintColor = StyleHelper.GetColor(IsGood ? "Green" : "Orange");
    }
}
