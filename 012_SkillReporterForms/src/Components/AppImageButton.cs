using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SkillReporter.Forms.Controls;
using SkillReporter.Forms.Infrastructure.Extensions;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// The app's icon button: an SVG icon with an optional text beside it, on a rounded frame that
    /// flashes PressedBackgroundColor when tapped and then runs Command.
    /// </summary>
    public class AppImageButton : HoverFrame
    {
        /// <summary>
        /// Command is never run directly on a tap while click animation is on: it is handed to
        /// TouchAnimationAsync together with CommandParameter.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(AppImageButton));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(AppImageButton));
        /// <summary>
        /// Changing ImageSource refreshes the shown image through UpdateColors, which resets the
        /// source to ImageSource even if a hover image was showing.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(AppImageButton), null, propertyChanged: OnAppearanceChanged);
        /// <summary>
        /// HoverImageSource has no change callback: a new value is picked up only at the next hover
        /// start.
        /// </summary>
        public static readonly BindableProperty HoverImageSourceProperty = BindableProperty.Create(nameof(HoverImageSource), typeof(string), typeof(AppImageButton));
        public static readonly BindableProperty ImageTintColorProperty = BindableProperty.Create(nameof(ImageTintColor), typeof(Color), typeof(AppImageButton), Color.Default, propertyChanged: OnAppearanceChanged);
        /// <summary>
        /// Color.Default here means "keep the current tint while pressed".
        /// </summary>
        public static readonly BindableProperty PressedImageTintColorProperty = BindableProperty.Create(nameof(PressedImageTintColor), typeof(Color), typeof(AppImageButton), Color.Default);
        /// <summary>
        /// Used only while IsEnabled is false; left at Color.Default, a disabled button keeps
        /// ImageTintColor.
        /// </summary>
        public static readonly BindableProperty DisabledImageTintColorProperty = BindableProperty.Create(nameof(DisabledImageTintColor), typeof(Color), typeof(AppImageButton), Color.Default, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty ImageHeightRequestProperty = BindableProperty.Create(nameof(ImageHeightRequest), typeof(double), typeof(AppImageButton), 24d);
        public static readonly BindableProperty ImageWidthRequestProperty = BindableProperty.Create(nameof(ImageWidthRequest), typeof(double), typeof(AppImageButton), 24d);
        public static readonly BindableProperty NormalBackgroundColorProperty = BindableProperty.Create(nameof(NormalBackgroundColor), typeof(Color), typeof(AppImageButton), Color.Transparent, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty PressedBackgroundColorProperty = BindableProperty.Create(nameof(PressedBackgroundColor), typeof(Color), typeof(AppImageButton), Color.FromHex("#E5E5E5"));
        public static readonly BindableProperty HoverBackgroundColorProperty = BindableProperty.Create(nameof(HoverBackgroundColor), typeof(Color), typeof(AppImageButton), Color.Default);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AppImageButton));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AppImageButton), Color.Default, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty TextStyleProperty = BindableProperty.Create(nameof(TextStyle), typeof(Style), typeof(AppImageButton));
        public static readonly BindableProperty TitleLineBreakModeProperty = BindableProperty.Create(nameof(TitleLineBreakMode), typeof(LineBreakMode), typeof(AppImageButton), LineBreakMode.NoWrap);
        public static readonly BindableProperty IsTextVisibleProperty = BindableProperty.Create(nameof(IsTextVisible), typeof(bool), typeof(AppImageButton), false);
        public static readonly BindableProperty IsImageVisibleProperty = BindableProperty.Create(nameof(IsImageVisible), typeof(bool), typeof(AppImageButton), true);
        /// <summary>
        /// Swapping sides rebuilds the children of contentLayout, so a change takes effect at once.
        /// </summary>
        public static readonly BindableProperty IsImageLeftSideProperty = BindableProperty.Create(nameof(IsImageLeftSide), typeof(bool), typeof(AppImageButton), true, propertyChanged: (b, o, n) => ((AppImageButton)b).ArrangeContent());
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(AppImageButton), 6d);
        /// <summary>
        /// The padding is applied as contentLayout's margin, so each change re-runs ArrangeContent.
        /// </summary>
        public static readonly BindableProperty PaddingLeftProperty = BindableProperty.Create(nameof(PaddingLeft), typeof(double), typeof(AppImageButton), 0d, propertyChanged: (b, o, n) => ((AppImageButton)b).ArrangeContent());
        public static readonly BindableProperty PaddingRightProperty = BindableProperty.Create(nameof(PaddingRight), typeof(double), typeof(AppImageButton), 0d, propertyChanged: (b, o, n) => ((AppImageButton)b).ArrangeContent());
        public static readonly BindableProperty ContentHorizontalOptionsProperty = BindableProperty.Create(nameof(ContentHorizontalOptions), typeof(LayoutOptions), typeof(AppImageButton), LayoutOptions.Center);
        public static readonly BindableProperty ContentVerticalOptionsProperty = BindableProperty.Create(nameof(ContentVerticalOptions), typeof(LayoutOptions), typeof(AppImageButton), LayoutOptions.Center);
        /// <summary>
        /// When false, a tap runs Command at once with no flash and no tint change.
        /// </summary>
        public static readonly BindableProperty IsClickAnimatedEnabledProperty = BindableProperty.Create(nameof(IsClickAnimatedEnabled), typeof(bool), typeof(AppImageButton), true);

        private readonly Frame animationBackground;
        private readonly StackLayout contentLayout;
        private readonly TintedCachedImage image;
        private readonly Label titleLabel;

        public AppImageButton()
        {
            // Zero padding lets the press layer in the Grid cover the whole frame edge to edge.
            Padding = 0;
            HasShadow = false;
            // The hover colour of the base frame follows HoverBackgroundColor.
            SetBinding(HoverColorProperty, new Binding(nameof(HoverBackgroundColor), source: this));

            // The press layer starts fully transparent and shares the button's corner radius, so
            // the flash has the same outline as the button.
            animationBackground = new Frame { Opacity = 0, HasShadow = false, Padding = 0 };
            animationBackground.SetBinding(BackgroundColorProperty, new Binding(nameof(PressedBackgroundColor), source: this));
            animationBackground.SetBinding(Frame.CornerRadiusProperty, new Binding(nameof(CornerRadius), source: this));

            image = new TintedCachedImage { VerticalOptions = LayoutOptions.Center };
            image.SetBinding(HeightRequestProperty, new Binding(nameof(ImageHeightRequest), source: this));
            image.SetBinding(WidthRequestProperty, new Binding(nameof(ImageWidthRequest), source: this));
            image.SetBinding(IsVisibleProperty, new Binding(nameof(IsImageVisible), source: this));

            titleLabel = new Label { VerticalOptions = LayoutOptions.Center, MaxLines = 1 };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            titleLabel.SetBinding(StyleProperty, new Binding(nameof(TextStyle), source: this));
            titleLabel.SetBinding(Label.LineBreakModeProperty, new Binding(nameof(TitleLineBreakMode), source: this));
            titleLabel.SetBinding(IsVisibleProperty, new Binding(nameof(IsTextVisible), source: this));

            contentLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            contentLayout.SetBinding(StackLayout.SpacingProperty, new Binding(nameof(Spacing), source: this));
            contentLayout.SetBinding(HorizontalOptionsProperty, new Binding(nameof(ContentHorizontalOptions), source: this));
            contentLayout.SetBinding(VerticalOptionsProperty, new Binding(nameof(ContentVerticalOptions), source: this));

            // animationBackground is added first, so it draws behind the image and text in the
            // same cell.
            Content = new Grid { Children = { animationBackground, contentLayout } };

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnTapped;
            GestureRecognizers.Add(tap);
            // Hovering shows HoverImageSource; if that is null or empty, UpdateImage keeps
            // ImageSource.
            ViewHoverStarted += (sender, e) => UpdateImage(HoverImageSource);
            ViewHoverFinished += (sender, e) => UpdateImage(null);

            // Change callbacks do not run for default values, so the initial layout and colours
            // are applied here.
            ArrangeContent();
            UpdateColors();
        }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public string ImageSource { get => (string)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public string HoverImageSource { get => (string)GetValue(HoverImageSourceProperty); set => SetValue(HoverImageSourceProperty, value); }
        public Color ImageTintColor { get => (Color)GetValue(ImageTintColorProperty); set => SetValue(ImageTintColorProperty, value); }
        public Color PressedImageTintColor { get => (Color)GetValue(PressedImageTintColorProperty); set => SetValue(PressedImageTintColorProperty, value); }
        public Color DisabledImageTintColor { get => (Color)GetValue(DisabledImageTintColorProperty); set => SetValue(DisabledImageTintColorProperty, value); }
        public double ImageHeightRequest { get => (double)GetValue(ImageHeightRequestProperty); set => SetValue(ImageHeightRequestProperty, value); }
        public double ImageWidthRequest { get => (double)GetValue(ImageWidthRequestProperty); set => SetValue(ImageWidthRequestProperty, value); }
        public Color NormalBackgroundColor { get => (Color)GetValue(NormalBackgroundColorProperty); set => SetValue(NormalBackgroundColorProperty, value); }
        public Color PressedBackgroundColor { get => (Color)GetValue(PressedBackgroundColorProperty); set => SetValue(PressedBackgroundColorProperty, value); }
        public Color HoverBackgroundColor { get => (Color)GetValue(HoverBackgroundColorProperty); set => SetValue(HoverBackgroundColorProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Style TextStyle { get => (Style)GetValue(TextStyleProperty); set => SetValue(TextStyleProperty, value); }
        public LineBreakMode TitleLineBreakMode { get => (LineBreakMode)GetValue(TitleLineBreakModeProperty); set => SetValue(TitleLineBreakModeProperty, value); }
        public bool IsTextVisible { get => (bool)GetValue(IsTextVisibleProperty); set => SetValue(IsTextVisibleProperty, value); }
        public bool IsImageVisible { get => (bool)GetValue(IsImageVisibleProperty); set => SetValue(IsImageVisibleProperty, value); }
        public bool IsImageLeftSide { get => (bool)GetValue(IsImageLeftSideProperty); set => SetValue(IsImageLeftSideProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
        public double PaddingLeft { get => (double)GetValue(PaddingLeftProperty); set => SetValue(PaddingLeftProperty, value); }
        public double PaddingRight { get => (double)GetValue(PaddingRightProperty); set => SetValue(PaddingRightProperty, value); }
        public LayoutOptions ContentHorizontalOptions { get => (LayoutOptions)GetValue(ContentHorizontalOptionsProperty); set => SetValue(ContentHorizontalOptionsProperty, value); }
        public LayoutOptions ContentVerticalOptions { get => (LayoutOptions)GetValue(ContentVerticalOptionsProperty); set => SetValue(ContentVerticalOptionsProperty, value); }
        public bool IsClickAnimatedEnabled { get => (bool)GetValue(IsClickAnimatedEnabledProperty); set => SetValue(IsClickAnimatedEnabledProperty, value); }

        private static void OnAppearanceChanged(BindableObject bindable, object oldValue, object newValue) => ((AppImageButton)bindable).UpdateColors();

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // IsEnabled belongs to the base class and has no callback of its own; this hook
            // switches to or from DisabledImageTintColor.
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                UpdateColors();
            }
        }

        /// <summary>
        /// A disabled button ignores taps entirely, even if Command could execute.
        /// </summary>
        private async void OnTapped(object sender, EventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            if (!IsClickAnimatedEnabled)
            {
                // A null Command or one whose CanExecute is false is skipped.
                if (Command?.CanExecute(CommandParameter) == true)
                {
                    Command.Execute(CommandParameter);
                }
                return;
            }

            if (PressedImageTintColor != Color.Default)
            {
                image.TintColor = PressedImageTintColor;
            }
            // The background flash and the text animation run at the same time; the colours are
            // only restored after both finish.
            await Task.WhenAll(
                animationBackground.TouchAnimationAsync(Command, CommandParameter),
                titleLabel.TextAnimationAsync(TextColor));
            // Restores the normal background, the normal or disabled tint and the text colour
            // after the pressed tint set above.
            UpdateColors();
        }

        /// <summary>
        /// The image goes left or right of the text; PaddingLeft and PaddingRight inset both.
        /// </summary>
        private void ArrangeContent()
        {
            // Clearing first keeps exactly two children whatever the previous order was.
            contentLayout.Children.Clear();
            contentLayout.Children.Add(IsImageLeftSide ? (View)image : titleLabel);
            contentLayout.Children.Add(IsImageLeftSide ? (View)titleLabel : image);
            // The left and right insets go on the margin; top and bottom are always zero.
            contentLayout.Margin = new Thickness(PaddingLeft, 0, PaddingRight, 0);
        }

        private void UpdateImage(string hoverSource)
        {
            // Null or empty falls back to ImageSource.
            image.Source = string.IsNullOrEmpty(hoverSource) ? ImageSource : hoverSource;
        }

        private void UpdateColors()
        {
            // Resets the frame to NormalBackgroundColor on every colour update, including after a
            // tap.
            BackgroundColor = NormalBackgroundColor;
            UpdateImage(null);
            // A disabled button with no DisabledImageTintColor keeps the normal tint.
            image.TintColor = !IsEnabled && DisabledImageTintColor != Color.Default ? DisabledImageTintColor : ImageTintColor;
            // Without a TextColor the colour of TextStyle shows.
            if (TextColor == Color.Default)
            {
                // Setting Color.Default would still be a local value above the style; clearing it
                // removes the value.
                titleLabel.ClearValue(Label.TextColorProperty);
            }
            else
            {
                titleLabel.TextColor = TextColor;
            }
        }
    }
}
