using System;
using Xamarin.Forms;

namespace Com.Raldaza.Controls.ProgressBar
{
    /// <summary>
    /// A rounded progress bar: a track (StartBackgroundColor to EndBackgroundColor) filled to
    /// PercentageValue (0..1) with StartProgressColor to EndProgressColor, and the percentage as
    /// text inside the filled part (PrimaryTextColor) or after it (SecondaryTextColor).
    /// </summary>
    public class DetailedProgressBar : ContentView
    {
        /// <summary>
        /// Only properties that change the layout re-run UpdateLayout. The corner radii and
        /// BorderColor need no callback because the constructor binds them straight to the frames.
        /// </summary>
        public static readonly BindableProperty PercentageValueProperty = BindableProperty.Create(nameof(PercentageValue), typeof(double), typeof(DetailedProgressBar), 0d, propertyChanged: OnLayoutChanged);
        /// <summary>
        /// Orientation also rebuilds both brushes, since the gradient direction follows it.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ProgressBarOrientation), typeof(DetailedProgressBar), ProgressBarOrientation.Horizontal, propertyChanged: OnOrientationChanged);
        public static readonly BindableProperty OuterCornerRadiusProperty = BindableProperty.Create(nameof(OuterCornerRadius), typeof(float), typeof(DetailedProgressBar), 0f);
        public static readonly BindableProperty InnerCornerRadiusProperty = BindableProperty.Create(nameof(InnerCornerRadius), typeof(float), typeof(DetailedProgressBar), 0f);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(DetailedProgressBar), 0d, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(DetailedProgressBar), Color.Transparent);
        public static readonly BindableProperty ProgressTextPositionProperty = BindableProperty.Create(nameof(ProgressTextPosition), typeof(ProgressBarTextPosition), typeof(DetailedProgressBar), ProgressBarTextPosition.Inside, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty ProgressTextOrientationProperty = BindableProperty.Create(nameof(ProgressTextOrientation), typeof(ProgressBarOrientation), typeof(DetailedProgressBar), ProgressBarOrientation.Horizontal, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty PrimaryTextColorProperty = BindableProperty.Create(nameof(PrimaryTextColor), typeof(Color), typeof(DetailedProgressBar), Color.White, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty SecondaryTextColorProperty = BindableProperty.Create(nameof(SecondaryTextColor), typeof(Color), typeof(DetailedProgressBar), Color.Black, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty StartProgressColorProperty = BindableProperty.Create(nameof(StartProgressColor), typeof(Color), typeof(DetailedProgressBar), Color.Default, propertyChanged: OnColorsChanged);
        public static readonly BindableProperty EndProgressColorProperty = BindableProperty.Create(nameof(EndProgressColor), typeof(Color), typeof(DetailedProgressBar), Color.Default, propertyChanged: OnColorsChanged);
        public static readonly BindableProperty StartBackgroundColorProperty = BindableProperty.Create(nameof(StartBackgroundColor), typeof(Color), typeof(DetailedProgressBar), Color.Default, propertyChanged: OnColorsChanged);
        public static readonly BindableProperty EndBackgroundColorProperty = BindableProperty.Create(nameof(EndBackgroundColor), typeof(Color), typeof(DetailedProgressBar), Color.Default, propertyChanged: OnColorsChanged);

        private readonly Frame track;
        private readonly Frame progress;
        private readonly Label text;

        public DetailedProgressBar()
        {
            track = new Frame { HasShadow = false, Padding = 0 };
            track.SetBinding(Frame.CornerRadiusProperty, new Binding(nameof(OuterCornerRadius), source: this));
            track.SetBinding(Frame.BorderColorProperty, new Binding(nameof(BorderColor), source: this));

            progress = new Frame { HasShadow = false, Padding = 0 };
            progress.SetBinding(Frame.CornerRadiusProperty, new Binding(nameof(InnerCornerRadius), source: this));

            text = new Label { FontSize = 10, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };

            // AbsoluteLayout draws children in the order they are added, so the label sits over
            // the fill and the fill sits over the track.
            Content = new AbsoluteLayout { Children = { track, progress, text } };
            // Property-changed callbacks do not fire for default values, so the initial brushes
            // must be built here.
            UpdateColors();
        }

        public double PercentageValue { get => (double)GetValue(PercentageValueProperty); set => SetValue(PercentageValueProperty, value); }
        public ProgressBarOrientation Orientation { get => (ProgressBarOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public float OuterCornerRadius { get => (float)GetValue(OuterCornerRadiusProperty); set => SetValue(OuterCornerRadiusProperty, value); }
        public float InnerCornerRadius { get => (float)GetValue(InnerCornerRadiusProperty); set => SetValue(InnerCornerRadiusProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public ProgressBarTextPosition ProgressTextPosition { get => (ProgressBarTextPosition)GetValue(ProgressTextPositionProperty); set => SetValue(ProgressTextPositionProperty, value); }
        public ProgressBarOrientation ProgressTextOrientation { get => (ProgressBarOrientation)GetValue(ProgressTextOrientationProperty); set => SetValue(ProgressTextOrientationProperty, value); }
        public Color PrimaryTextColor { get => (Color)GetValue(PrimaryTextColorProperty); set => SetValue(PrimaryTextColorProperty, value); }
        public Color SecondaryTextColor { get => (Color)GetValue(SecondaryTextColorProperty); set => SetValue(SecondaryTextColorProperty, value); }
        public Color StartProgressColor { get => (Color)GetValue(StartProgressColorProperty); set => SetValue(StartProgressColorProperty, value); }
        public Color EndProgressColor { get => (Color)GetValue(EndProgressColorProperty); set => SetValue(EndProgressColorProperty, value); }
        public Color StartBackgroundColor { get => (Color)GetValue(StartBackgroundColorProperty); set => SetValue(StartBackgroundColorProperty, value); }
        public Color EndBackgroundColor { get => (Color)GetValue(EndBackgroundColorProperty); set => SetValue(EndBackgroundColorProperty, value); }

        private bool IsHorizontal => Orientation == ProgressBarOrientation.Horizontal;

        private static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue) => ((DetailedProgressBar)bindable).UpdateLayout();

        private static void OnOrientationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var bar = (DetailedProgressBar)bindable;
            bar.UpdateColors();
            bar.UpdateLayout();
        }

        private static void OnColorsChanged(BindableObject bindable, object oldValue, object newValue) => ((DetailedProgressBar)bindable).UpdateColors();

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout depends on the allocated size, so it is recomputed on every resize as well as
            // on property changes.
            UpdateLayout();
        }

        /// <summary>
        /// The track fills the view inside BorderWidth; the filled part grows from the left
        /// (horizontal) or from the bottom (vertical).
        /// </summary>
        private void UpdateLayout()
        {
            // Before the first size allocation Width and Height are not positive. OnSizeAllocated
            // calls this again once they are.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            // Out-of-range values are clamped: 1.5 draws a full bar showing "100%", and -0.2 draws
            // an empty one showing "0%".
            var value = Math.Max(0, Math.Min(1, PercentageValue));
            // The fill is inset by BorderWidth on every side. Max keeps the size non-negative when
            // the border is wider than half the view. For example, a 200 x 20 view with
            // BorderWidth 2 gives an inner area of (2, 2, 196, 16).
            var inner = new Rectangle(BorderWidth, BorderWidth, Math.Max(0, Width - 2 * BorderWidth), Math.Max(0, Height - 2 * BorderWidth));
            // At 0.25, a horizontal bar in that example fills (2, 2, 49, 16). A vertical bar in a
            // 200 x 100 view fills from a top of 98 - 24 = 74, giving (2, 74, 196, 24), so the
            // fill stays anchored to the bottom.
            var filled = IsHorizontal
                ? new Rectangle(inner.X, inner.Y, inner.Width * value, inner.Height)
                : new Rectangle(inner.X, inner.Bottom - inner.Height * value, inner.Width, inner.Height * value);
            AbsoluteLayout.SetLayoutBounds(track, new Rectangle(0, 0, Width, Height));
            AbsoluteLayout.SetLayoutBounds(progress, filled);

            var isInside = ProgressTextPosition == ProgressBarTextPosition.Inside;
            // Math.Round rounds halves to even, so 0.125 shows "12%" rather than "13%".
            text.Text = $"{Math.Round(value * 100)}%";
            text.TextColor = isInside ? PrimaryTextColor : SecondaryTextColor;
            // Text orientation is independent of the bar orientation. Vertical turns the label a
            // quarter turn counter-clockwise.
            text.Rotation = ProgressTextOrientation == ProgressBarOrientation.Vertical ? -90 : 0;
            // Inside text is centred on the filled part and moves with it. Outside text is centred
            // on the whole inner area.
            AbsoluteLayout.SetLayoutBounds(text, isInside ? filled : inner);
        }

        private void UpdateColors()
        {
            track.Background = CreateBrush(StartBackgroundColor, EndBackgroundColor);
            progress.Background = CreateBrush(StartProgressColor, EndProgressColor);
        }

        private Brush CreateBrush(Color start, Color end)
        {
            // The gradient runs left to right, or top to bottom when vertical. In a vertical bar
            // the start colour therefore sits at the top, away from the end the fill grows from.
            var endPoint = IsHorizontal ? new Point(1, 0) : new Point(0, 1);
            return new LinearGradientBrush(new GradientStopCollection { new GradientStop(start, 0), new GradientStop(end, 1) }, new Point(0, 0), endPoint);
        }
    }
}
