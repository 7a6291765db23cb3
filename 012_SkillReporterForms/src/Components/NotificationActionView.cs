using System.Windows.Input;
using MvvmCross.Commands;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// A notice card: title, formatted message and one action button running ButtonCommand.
    /// </summary>
    public class NotificationActionView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(NotificationActionView));
        public static readonly BindableProperty MessageFormattedStringProperty = BindableProperty.Create(nameof(MessageFormattedString), typeof(FormattedString), typeof(NotificationActionView));
        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(NotificationActionView));
        /// <summary>
        /// Typed as IMvxCommand, unlike the ICommand of the other components, so a binding must
        /// supply that type.
        /// </summary>
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand), typeof(IMvxCommand), typeof(NotificationActionView));
        /// <summary>
        /// Bound to the button's WidthRequest, where -1 means no request, so by default the button
        /// sizes itself to its text.
        /// </summary>
        public static readonly BindableProperty ButtonWidthProperty = BindableProperty.Create(nameof(ButtonWidth), typeof(double), typeof(NotificationActionView), -1d);

        public NotificationActionView()
        {
            var title = new Label { Style = StyleHelper.GetStyle("BoldMediumFontStyle") };
            // Every binding uses this view as its source, so the parts follow this view's own
            // properties and ignore the BindingContext the page supplies.
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            var message = new Label { Style = StyleHelper.GetStyle("SmallFontStyle") };
            message.SetBinding(Label.FormattedTextProperty, new Binding(nameof(MessageFormattedString), source: this));

            // Start keeps the button at its natural width instead of stretching across the frame.
            // Any width comes only from ButtonWidth.
            var button = new AppButton { HorizontalOptions = LayoutOptions.Start, Style = StyleHelper.GetStyle("PrimaryButtonStyle") };
            button.SetBinding(AppButton.TextProperty, new Binding(nameof(ButtonText), source: this));
            button.SetBinding(AppButton.CommandProperty, new Binding(nameof(ButtonCommand), source: this));
            button.SetBinding(WidthRequestProperty, new Binding(nameof(ButtonWidth), source: this));

            Content = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(24),
                Content = new StackLayout { Spacing = 16, Children = { title, message, button } }
            };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FormattedString MessageFormattedString { get => (FormattedString)GetValue(MessageFormattedStringProperty); set => SetValue(MessageFormattedStringProperty, value); }
        public string ButtonText { get => (string)GetValue(ButtonTextProperty); set => SetValue(ButtonTextProperty, value); }
        public IMvxCommand ButtonCommand { get => (IMvxCommand)GetValue(ButtonCommandProperty); set => SetValue(ButtonCommandProperty, value); }
        public double ButtonWidth { get => (double)GetValue(ButtonWidthProperty); set => SetValue(ButtonWidthProperty, value); }
    }
}
