using System.Windows.Input;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// A rounded password entry with an eye icon on its right that shows or hides the password.
    /// Padding pads the text inside the entry (leave room on the right for the icon);
    /// TextChangedCommand runs with the new text on every change.
    /// </summary>
    public class PasswordEntry : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PasswordEntry), null, BindingMode.TwoWay);
        /// <summary>
        /// new hides ContentView.Padding, so Padding insets the entry's text instead of padding
        /// around the control. The default is 8 left and right, 0 top and bottom.
        /// </summary>
        public static new readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(PasswordEntry), new Thickness(8, 0));
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(PasswordEntry), 0d);
        public static readonly BindableProperty IsWarningProperty = BindableProperty.Create(nameof(IsWarning), typeof(bool), typeof(PasswordEntry), false);
        public static readonly BindableProperty ClickKeyEntryCommandProperty = BindableProperty.Create(nameof(ClickKeyEntryCommand), typeof(ICommand), typeof(PasswordEntry));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PasswordEntry));
        public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(PasswordEntry));

        public PasswordEntry()
        {
            var entry = new RoundedEntry { IsPassword = true, VerticalOptions = LayoutOptions.Fill };
            // TwoWay so typed text flows back into Text and on to its binding.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(RoundedEntry.PaddingProperty, new Binding(nameof(Padding), source: this));
            entry.SetBinding(RoundedEntry.BorderRadiusProperty, new Binding(nameof(BorderRadius), source: this));
            entry.SetBinding(RoundedEntry.IsWarningProperty, new Binding(nameof(IsWarning), source: this));
            entry.SetBinding(RoundedEntry.ClickKeyEntryCommandProperty, new Binding(nameof(ClickKeyEntryCommand), source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            // TextChanged follows every change of the entry's text. That includes text pushed in
            // through the Text binding, not only typing.
            entry.TextChanged += (sender, e) =>
            {
                if (TextChangedCommand?.CanExecute(e.NewTextValue) == true)
                {
                    TextChangedCommand.Execute(e.NewTextValue);
                }
            };

            // Starts on the closed eye to match IsPassword = true above.
            var eye = new TintedCachedImage
            {
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = new Thickness(0, 0, 12, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Source = "resource://SkillReporter.Forms.Resources.eye_closed.svg"
            };
            var eyeTap = new TapGestureRecognizer();
            eyeTap.Tapped += (sender, e) =>
            {
                // The icon is swapped together with the mode, so it always shows the current
                // state.
                entry.IsPassword = !entry.IsPassword;
                eye.Source = entry.IsPassword ? "resource://SkillReporter.Forms.Resources.eye_closed.svg" : "resource://SkillReporter.Forms.Resources.eye_open.svg";
            };
            eye.GestureRecognizers.Add(eyeTap);

            // Both share one grid cell, so the eye overlays the entry's right end, placed there by
            // End and its 12 right margin. The entry's right padding must leave room for it.
            Content = new Grid { Children = { entry, eye } };
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public new Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public double BorderRadius { get => (double)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }
        public bool IsWarning { get => (bool)GetValue(IsWarningProperty); set => SetValue(IsWarningProperty, value); }
        public ICommand ClickKeyEntryCommand { get => (ICommand)GetValue(ClickKeyEntryCommandProperty); set => SetValue(ClickKeyEntryCommandProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public ICommand TextChangedCommand { get => (ICommand)GetValue(TextChangedCommandProperty); set => SetValue(TextChangedCommandProperty, value); }
    }
}
