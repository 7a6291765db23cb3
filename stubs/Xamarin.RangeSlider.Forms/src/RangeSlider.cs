// Stand-in for Xamarin.RangeSlider.Forms' RangeSlider: a view with its styling properties
// (the ones the app's style sets).
using Xamarin.Forms;

namespace Xamarin.RangeSlider.Forms
{
    /// <summary>
    /// Holds only these styling properties and draws nothing; the library's RangeSlider also
    /// carries its value range and thumbs.
    /// </summary>
    public class RangeSlider : View
    {
        public static readonly BindableProperty ActiveColorProperty =
            BindableProperty.Create(nameof(ActiveColor), typeof(Color), typeof(RangeSlider), Color.Default);

        public static readonly BindableProperty BarHeightProperty =
            BindableProperty.Create(nameof(BarHeight), typeof(int), typeof(RangeSlider), 0);

        public static readonly BindableProperty ShowTextAboveThumbsProperty =
            BindableProperty.Create(nameof(ShowTextAboveThumbs), typeof(bool), typeof(RangeSlider), false);

        public static readonly BindableProperty StepValueProperty =
            BindableProperty.Create(nameof(StepValue), typeof(float), typeof(RangeSlider), 0f);

        public static readonly BindableProperty StepValueContinuouslyProperty =
            BindableProperty.Create(nameof(StepValueContinuously), typeof(bool), typeof(RangeSlider), false);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RangeSlider), Color.Default);

        public static readonly BindableProperty TextFormatProperty =
            BindableProperty.Create(nameof(TextFormat), typeof(string), typeof(RangeSlider), "F0");

        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create(nameof(TextSize), typeof(double), typeof(RangeSlider), 10d);

        public Color ActiveColor { get => (Color)GetValue(ActiveColorProperty); set => SetValue(ActiveColorProperty, value); }
        public int BarHeight { get => (int)GetValue(BarHeightProperty); set => SetValue(BarHeightProperty, value); }
        public bool ShowTextAboveThumbs { get => (bool)GetValue(ShowTextAboveThumbsProperty); set => SetValue(ShowTextAboveThumbsProperty, value); }
        public float StepValue { get => (float)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }
        public bool StepValueContinuously { get => (bool)GetValue(StepValueContinuouslyProperty); set => SetValue(StepValueContinuouslyProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string TextFormat { get => (string)GetValue(TextFormatProperty); set => SetValue(TextFormatProperty, value); }

        [TypeConverter(typeof(FontSizeConverter))]
        public double TextSize { get => (double)GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }
    }
}
