using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// A hint box: an icon on the left and the given message content beside it.
    /// </summary>
    public class HintMessageView : Frame
    {
        /// <summary>
        /// The message view is moved into messageContainer when set; null clears it.
        /// </summary>
        public static readonly BindableProperty MessageContentProperty = BindableProperty.Create(nameof(MessageContent), typeof(View), typeof(HintMessageView), null, propertyChanged: (b, o, n) => ((HintMessageView)b).messageContainer.Content = (View)n);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(HintMessageView));
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(HintMessageView), 24d);
        public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(HintMessageView), 24d);

        private readonly ContentView messageContainer = new ContentView { VerticalOptions = LayoutOptions.Center };

        public HintMessageView()
        {
            HasShadow = false;
            // Fixed in the constructor, so values set in markup afterwards replace them.
            CornerRadius = 8;
            Padding = new Thickness(16, 8);

            // Start keeps the icon at the top of a tall message, while the message itself is
            // centred.
            var image = new TintedCachedImage { VerticalOptions = LayoutOptions.Start };
            image.SetBinding(TintedCachedImage.SourceProperty, new Binding(nameof(ImageSource), source: this));
            image.SetBinding(HeightRequestProperty, new Binding(nameof(ImageHeight), source: this));
            image.SetBinding(WidthRequestProperty, new Binding(nameof(ImageWidth), source: this));

            // The icon column is sized to the icon; the message column takes the remaining width,
            // 12 apart.
            var grid = new Grid { ColumnSpacing = 12, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star } } };
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(messageContainer, 1, 0);
            Content = grid;
        }

        public View MessageContent { get => (View)GetValue(MessageContentProperty); set => SetValue(MessageContentProperty, value); }
        public string ImageSource { get => (string)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public double ImageHeight { get => (double)GetValue(ImageHeightProperty); set => SetValue(ImageHeightProperty, value); }
        public double ImageWidth { get => (double)GetValue(ImageWidthProperty); set => SetValue(ImageWidthProperty, value); }
    }
}
