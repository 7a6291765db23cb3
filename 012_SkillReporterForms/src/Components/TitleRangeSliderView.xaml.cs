/*
 * Shows a pair of sliders that pick a lower and an upper depth, each with a label that moves
 * sideways with its thumb and shows the value in millimetres or inches. Bindable properties bring
 * the range, step, titles, format and units in from the page. Their change callbacks either apply
 * the range to both sliders or reformat the labels. The slider value handlers keep the lower thumb
 * below the upper one by StepValue, then refresh the moved label's text and position. The size
 * handlers move the labels again when a slider's width changes, because the label offset depends
 * on that width.
 */
using System;
using System.Windows.Input;

using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Infrastructure.Helpers;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleRangeSliderView : ContentView
    {
        /// <summary>
        /// Chooses how UpdateTextValue renders both labels, and a change reformats them at once
        /// through OnDepthUnitsProperty.
        /// </summary>
        public static readonly BindableProperty DepthUnitsProperty =
            BindableProperty.Create(
                nameof(DepthUnits),
                typeof(DepthUnits),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnDepthUnitsProperty);

        public static readonly BindableProperty LowerTitleProperty =
            BindableProperty.Create(
                nameof(LowerTitle),
                typeof(string),
                typeof(TitleRangeSliderView),
                string.Empty,
                BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// A change here runs OnLowerValuePropertyChanged, which lines up the upper slider's
        /// minimum with the lower one. This is also the number the lower label shows.
        /// </summary>
        public static readonly BindableProperty LowerValueProperty =
            BindableProperty.Create(
                nameof(LowerValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnLowerValuePropertyChanged);

        public static readonly BindableProperty UpperTitleProperty =
            BindableProperty.Create(
                nameof(UpperTitle),
                typeof(string),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: null);

        public static readonly BindableProperty UpperValueProperty =
            BindableProperty.Create(
                nameof(UpperValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: null);

        public static readonly BindableProperty IsUpperEnableProperty =
            BindableProperty.Create(
                nameof(IsUpperEnable),
                typeof(bool),
                typeof(TitleRangeSliderView),
                true,
                BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// Like IsUpperEnable, for the lower slider.
        /// </summary>
        public static readonly BindableProperty IsLowerEnableProperty =
            BindableProperty.Create(
                nameof(IsLowerEnable),
                typeof(bool),
                typeof(TitleRangeSliderView),
                true,
                BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// Copied onto the Maximum of both sliders when it changes, so the two thumbs share one
        /// upper bound.
        /// </summary>
        public static readonly BindableProperty MaximumValueProperty =
            BindableProperty.Create(
                nameof(MaximumValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnMaximumValueProperty);

        /// <summary>
        /// Applied to the lower slider's Minimum, which the upper slider then copies.
        /// </summary>
        public static readonly BindableProperty MinimumValueProperty =
            BindableProperty.Create(
                nameof(MinimumValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnMinimumValueProperty);

        /// <summary>
        /// Numeric format string passed to double.ToString for both labels, and a change reformats
        /// them right away.
        /// </summary>
        public static readonly BindableProperty TextFormatProperty =
            BindableProperty.Create(
                nameof(TextFormat),
                typeof(string),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnTextFormatProperty);

        /// <summary>
        /// Gap the value handlers leave between the thumbs when one is dragged onto or past the
        /// other.
        /// </summary>
        public static readonly BindableProperty StepValueProperty =
            BindableProperty.Create(
                nameof(StepValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: null);

        public static readonly BindableProperty IsEnabledWithTapProperty =
            BindableProperty.Create(
                nameof(IsEnabledWithTap),
                typeof(bool),
                typeof(TitleRangeSliderView),
                true,
                BindingMode.OneWay,
                propertyChanged: null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                nameof(Command),
                typeof(ICommand),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.TwoWay,
                propertyChanged: null);

        public DepthUnits DepthUnits
        {
            get => (DepthUnits)GetValue(DepthUnitsProperty);
            set => SetValue(DepthUnitsProperty, value);
        }
        public string LowerTitle
        {
            get => (string)GetValue(LowerTitleProperty);
            set => SetValue(LowerTitleProperty, value);
        }
        public double LowerValue
        {
            get => (double)GetValue(LowerValueProperty);
            set => SetValue(LowerValueProperty, value);
        }
        public string UpperTitle
        {
            get => (string)GetValue(UpperTitleProperty);
            set => SetValue(UpperTitleProperty, value);
        }
        public double UpperValue
        {
            get => (double)GetValue(UpperValueProperty);
            set => SetValue(UpperValueProperty, value);
        }

        #region Properties

        public bool IsUpperEnable
        {
            get => (bool)GetValue(IsUpperEnableProperty);
            set => SetValue(IsUpperEnableProperty, value);
        }
        public bool IsLowerEnable
        {
            get => (bool)GetValue(IsLowerEnableProperty);
            set => SetValue(IsLowerEnableProperty, value);
        }
        public double MaximumValue
        {
            get => (double)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }
        public double MinimumValue
        {
            get => (double)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }
        public string TextFormat
        {
            get => (string)GetValue(TextFormatProperty);
            set => SetValue(TextFormatProperty, value);
        }
        public double StepValue
        {
            get => (double)GetValue(StepValueProperty);
            set => SetValue(StepValueProperty, value);
        }
        public bool IsEnabledWithTap
        {
            get => (bool)GetValue(IsEnabledWithTapProperty);
            set => SetValue(IsEnabledWithTapProperty, value);
        }
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
        #endregion

        public TitleRangeSliderView() => InitializeComponent();

        private static void OnTextFormatProperty(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as TitleRangeSliderView;
            // Both labels are refreshed because one format applies to each of them.
            view.UpdateTextValue(view.LowerLabel, view.LowerValue);
            view.UpdateTextValue(view.UpperLabel, view.UpperValue);
        }

        private static void OnDepthUnitsProperty(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as TitleRangeSliderView;
            // The units change how both values are converted, so both labels are rewritten.
            view.UpdateTextValue(view.LowerLabel, view.LowerValue);
            view.UpdateTextValue(view.UpperLabel, view.UpperValue);
        }

        private static void OnMaximumValueProperty(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is TitleRangeSliderView view))
                return;
            // The new value arrives boxed as an object. It is turned back into a double through
            // its string form and applied to both sliders.
            view.LowerSlider.Maximum = double.Parse(newValue.ToString());
            view.UpperSlider.Maximum = double.Parse(newValue.ToString());
        }

        private static void OnMinimumValueProperty(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is TitleRangeSliderView view))
                return;
            view.LowerSlider.Minimum = double.Parse(newValue.ToString());
            // The upper minimum is copied from the lower one after parsing, so both sliders share
            // a single lower bound.
            view.UpperSlider.Minimum = view.LowerSlider.Minimum;
        }

        private static void OnLowerValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is TitleRangeSliderView view))
                return;

            // The upper slider's minimum follows the lower slider's minimum.
            if (view.UpperSlider.Minimum != view.LowerSlider.Minimum)
            {
                // Written only when the two differ, so an unchanged minimum is not reassigned.
                view.UpperSlider.Minimum = view.LowerSlider.Minimum;
            }
        }

        private void OnLowerSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Convert.ToInt32 rounds the new value to the nearest whole number, with halves going
            // to even, before the comparison. Example: upper at 10, StepValue 1, lower dragged to
            // 10.4 rounds to 10, so the lower thumb is set back to 9. The check is skipped while
            // the upper slider sits at 0 or below.
            if (Convert.ToInt32(e.NewValue) >= UpperSlider.Value && UpperSlider.Value  > 0)
            {
                // Sets the slider directly, which moves the thumb back. With a StepValue of 0 the
                // lower thumb would land exactly on the upper one.
                LowerSlider.Value = UpperSlider.Value - StepValue;
            }
            
            // The label text comes from the LowerValue property rather than e.NewValue. The
            // position is worked out after the text because the single-character offset depends on
            // the new text.
            UpdateTextValue(LowerLabel, LowerValue);
            CalculateLabelPosition(LowerLabel, LowerSlider);
        }

        private void OnLowerSliderSizeChanged(object sender, EventArgs e)
        {
            // Width is part of the position formula, so the label is placed again whenever the
            // slider is resized.
            CalculateLabelPosition(LowerLabel, LowerSlider);
        }

        private void OnUpperSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Mirrors the lower check: a rounded new value at or below the lower thumb pushes the
            // upper thumb to LowerSlider.Value + StepValue. Example: lower at 5, StepValue 1,
            // upper dragged to 4.6 rounds to 5, so the upper thumb becomes 6. This guard accepts a
            // lower value of 0, while the lower handler requires an upper value above 0.
            if (Convert.ToInt32(e.NewValue) <= LowerSlider.Value && LowerSlider.Value >= 0)
            {
                UpperSlider.Value = LowerSlider.Value + StepValue;
            }

            // Reads UpperValue for the text, then repositions the label, in the same order as the
            // lower handler.
            UpdateTextValue(UpperLabel, UpperValue);

            CalculateLabelPosition(UpperLabel, UpperSlider);
        }

        private void OnUpperSliderSizeChanged(object sender, EventArgs e)
        {
            // Keeps the upper label lined up with its thumb after the slider's width changes.
            CalculateLabelPosition(UpperLabel, UpperSlider);
        }

        private void CalculateLabelPosition(Label label, Slider slider)
        {
            var width = slider.Width - 20; // fixed by width of Thumb
            // Maps the value's share of the range onto the usable width. Example: Width 220,
            // Minimum 0, Maximum 100 and Value 25 give 200 × 0.25 = 50.
            var position = (slider.Value - slider.Minimum) / (slider.Maximum - slider.Minimum) * width;
            // Labels with one character are shifted 5 more units right, so in the example the
            // offset becomes 55. Null text does not count as one character.
            if(label.Text?.Length == 1) position += 5;
            // Animates only the X translation, over 30 milliseconds, and leaves the label's layout
            // position untouched.
            label.TranslateTo(position, 0, 30);
        }

        private void UpdateTextValue(Label label, double value)
        {
            // Values are treated as millimetres. Millimeters formats them unchanged, while Inches
            // first converts them with MathHelper.ConvertMmToInches. Any other unit leaves the
            // label text as it was.
            switch (DepthUnits)
            {
                case DepthUnits.Millimeters:
                    label.Text = value.ToString(TextFormat);
                    break;
                case DepthUnits.Inches:
                    label.Text = MathHelper.ConvertMmToInches(value).ToString(TextFormat);
                    break;
            }
        }
    }
}
