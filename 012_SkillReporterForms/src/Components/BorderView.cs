using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// A rounded, bordered card: a header with icon and title (and an optional view on the
    /// right) above MainContent.
    /// </summary>
    public class BorderView : ContentView
    {
        /// <summary>
        /// MainContent is not a child by binding: the view is moved into mainContainer here, and
        /// null leaves the body empty.
        /// </summary>
        public static readonly BindableProperty MainContentProperty = BindableProperty.Create(nameof(MainContent), typeof(View), typeof(BorderView), null, propertyChanged: (b, o, n) => ((BorderView)b).mainContainer.Content = (View)n);
        /// <summary>
        /// Goes in the third header column, sized to its content and aligned to the end.
        /// </summary>
        public static readonly BindableProperty TopRightContainerProperty = BindableProperty.Create(nameof(TopRightContainer), typeof(View), typeof(BorderView), null, propertyChanged: (b, o, n) => ((BorderView)b).topRightContainer.Content = (View)n);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BorderView));
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(BorderView));
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(BorderView), Color.Default);
        /// <summary>
        /// A float, to match Frame.CornerRadius, which it is bound to.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(BorderView), 8f);

        private readonly ContentView mainContainer = new ContentView();
        private readonly ContentView topRightContainer = new ContentView { HorizontalOptions = LayoutOptions.End };

        public BorderView()
        {
            var icon = new TintedCachedImage { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(TintedCachedImage.SourceProperty, new Binding(nameof(ImageSource), source: this));

            var title = new Label { VerticalOptions = LayoutOptions.Center, Style = StyleHelper.GetStyle("BoldSmallFontStyle") };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            // The icon and the right view take only their own width; the title gets the rest.
            var header = new Grid { ColumnSpacing = 8, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } } };
            header.Children.Add(icon, 0, 0);
            header.Children.Add(title, 1, 0);
            header.Children.Add(topRightContainer, 2, 0);

            // White card with a 16 padding and no shadow; zero spacing puts MainContent directly
            // under the header.
            var frame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(16),
                BackgroundColor = Color.White,
                Content = new StackLayout { Spacing = 0, Children = { header, mainContainer } }
            };
            frame.SetBinding(Frame.BorderColorProperty, new Binding(nameof(BorderColor), source: this));
            frame.SetBinding(Frame.CornerRadiusProperty, new Binding(nameof(CornerRadius), source: this));
            Content = frame;
        }

        public View MainContent { get => (View)GetValue(MainContentProperty); set => SetValue(MainContentProperty, value); }
        public View TopRightContainer { get => (View)GetValue(TopRightContainerProperty); set => SetValue(TopRightContainerProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string ImageSource { get => (string)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
