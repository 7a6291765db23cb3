/*
 * A one-time-code input built from the single-character Entry children of Container, exposing its
 * state through bindable properties so XAML and view models can bind to it. Each Entry's
 * text-changed event runs OnRoundedEntryTextChanged. A typed character moves focus forward, and a
 * deleted character moves focus back. Once every entry has text, OtpValue gets the joined code and
 * IsFilled is set to true.
 */
using System;
using System.Linq;
using System.Windows.Input;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtpComponentView : StackLayout
    {
        public static readonly BindableProperty InvalidColorProperty = BindableProperty.Create(
            nameof(InvalidColor), typeof(Color), typeof(OtpComponentView), StyleHelper.GetColor("Red"),
            BindingMode.OneWay);

        public static readonly BindableProperty IsInvalidProperty = BindableProperty.Create(
            nameof(IsInvalid), typeof(bool), typeof(OtpComponentView), null, BindingMode.OneWay);

        /// <summary>
        /// Two-way, so a bound view model sees the filled state this view sets from the handler.
        /// </summary>
        public static readonly BindableProperty IsFilledProperty = BindableProperty.Create(
            nameof(IsFilled), typeof(bool), typeof(OtpComponentView), default(bool), BindingMode.TwoWay);

        public static readonly BindableProperty ClearOnFailedProperty = BindableProperty.Create(
            nameof(ClearOnFailed), typeof(bool), typeof(OtpComponentView), true,
            BindingMode.OneWay);

        public static readonly BindableProperty OnFilledCommandProperty = BindableProperty.Create(
            nameof(OnFilledCommand), typeof(ICommand), typeof(OtpComponentView), default(ICommand),
            BindingMode.OneWay);

        /// <summary>
        /// Two-way and null until every entry holds text; the handler pushes the joined code back
        /// to the binding source.
        /// </summary>
        public static readonly BindableProperty OtpValueProperty = BindableProperty.Create(
            nameof(OtpValue), typeof(string), typeof(OtpComponentView), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty ValidationTextMessageProperty = BindableProperty.Create(
            nameof(ValidationTextMessage), typeof(string), typeof(OtpComponentView), default(string),
            BindingMode.OneWay);

        public Color InvalidColor { get => (Color)GetValue(InvalidColorProperty); set => SetValue(InvalidColorProperty, value); }
        public bool IsInvalid { get => (bool)GetValue(IsInvalidProperty); set => SetValue(IsInvalidProperty, value); }
        public bool IsFilled { get => (bool)GetValue(IsFilledProperty); set => SetValue(IsFilledProperty, value); }

        public bool ClearOnFailed
        {
            get => (bool)GetValue(ClearOnFailedProperty);
            set => SetValue(ClearOnFailedProperty, value);
        }

        public ICommand OnFilledCommand
        {
            get => (ICommand)GetValue(OnFilledCommandProperty);
            set => SetValue(OnFilledCommandProperty, value);
        }

        public string OtpValue { get => (string)GetValue(OtpValueProperty); set => SetValue(OtpValueProperty, value); }

        public string ValidationTextMessage
        {
            get => (string)GetValue(ValidationTextMessageProperty);
            set => SetValue(ValidationTextMessageProperty, value);
        }

        public OtpComponentView()
        {
            InitializeComponent();
        }

        private void OnRoundedEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is Entry entry)) return;

            // The order of Entry children in Container defines digit positions, so index is the
            // entry's position in that order. The index is null only when Container or its
            // Children is null.
            var entries = Container?.Children?.OfType<Entry>();
            var index = entries?.IndexOf(entry);
            if (!index.HasValue) return;

            // Any clearing resets the combined value and both flags. Execution then continues, so
            // a deletion can still reach the focus-back step below.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                SetValue(OtpValueProperty, null);
                IsFilled = false;
                IsInvalid = false;
            }

            // Only an entry holding exactly one character counts as a typed digit. With four
            // entries, filling the third while the others hold "1", "2" and "4" sets OtpValue to
            // "1234" and moves focus to the fourth.
            if (!string.IsNullOrEmpty(entry.Text) && entry.Text.Length == 1)
            {
                var isFilled = entries?.All(item => !string.IsNullOrEmpty(item.Text)) ?? false;
                OtpValue = isFilled ? string.Concat(entries?.Select(x => x.Text)) : null;
                IsFilled = isFilled;

                // In the last entry there is no next element, so focus stays put.
                var nextEntry = entries?.ElementAtOrDefault(index.Value + 1);
                if (nextEntry == null) return;

                nextEntry.Focus();
                return;
            }

            // A change from one character to empty is a deletion, which steps focus back one
            // entry.
            if (e.OldTextValue?.Length == 1)
            {
                if (e.NewTextValue?.Length == 0)
                {
                    // The first entry (index 0) has no previous entry, so focus stays there.
                    if (index - 1 < 0) return;
                    OtpValue = null;
                    IsFilled = false;
                    var prevEntry = entries?.ElementAtOrDefault(index.Value - 1);
                    if (prevEntry == null) return;

                    prevEntry.Focus();
                }
            }
        }
    }
}
