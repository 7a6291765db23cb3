using System.Windows.Input;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// A two-way switch drawn as two halves (Off on the left, On on the right), each with a text
    /// and a description; tapping a half selects it and runs Command with true for On, false
    /// for Off.
    /// </summary>
    public class OnOffButton : ContentView
    {
        public static readonly BindableProperty ButtonHeightProperty = BindableProperty.Create(nameof(ButtonHeight), typeof(double), typeof(OnOffButton), 48d);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(OnOffButton), false);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(OnOffButton));
        public static readonly BindableProperty OnTextProperty = BindableProperty.Create(nameof(OnText), typeof(string), typeof(OnOffButton));
        public static readonly BindableProperty OffTextProperty = BindableProperty.Create(nameof(OffText), typeof(string), typeof(OnOffButton));
        public static readonly BindableProperty OnDescriptionProperty = BindableProperty.Create(nameof(OnDescription), typeof(string), typeof(OnOffButton));
        public static readonly BindableProperty OffDescriptionProperty = BindableProperty.Create(nameof(OffDescription), typeof(string), typeof(OnOffButton));

        private readonly Frame offHalf;
        private readonly Frame onHalf;
        /// <summary>
        /// Only taps set this, and nothing outside can read it. It starts false, so Off shows as
        /// selected until a half is tapped.
        /// </summary>
        private bool isOn;

        public OnOffButton()
        {
            offHalf = CreateHalf(nameof(OffText), nameof(OffDescription), false);
            onHalf = CreateHalf(nameof(OnText), nameof(OnDescription), true);

            // Two equal star columns, so both halves get the same width whatever their text.
            var grid = new Grid { ColumnSpacing = 8, ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() } };
            grid.Children.Add(offHalf, 0, 0);
            grid.Children.Add(onHalf, 1, 0);
            Content = grid;
            // Paints the initial Off selection. Without it both halves keep the Frame's default
            // background.
            UpdateState();
        }

        public double ButtonHeight { get => (double)GetValue(ButtonHeightProperty); set => SetValue(ButtonHeightProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public string OnText { get => (string)GetValue(OnTextProperty); set => SetValue(OnTextProperty, value); }
        public string OffText { get => (string)GetValue(OffTextProperty); set => SetValue(OffTextProperty, value); }
        public string OnDescription { get => (string)GetValue(OnDescriptionProperty); set => SetValue(OnDescriptionProperty, value); }
        public string OffDescription { get => (string)GetValue(OffDescriptionProperty); set => SetValue(OffDescriptionProperty, value); }

        /// <summary>
        /// value is what this half stands for (true for On). The tap handler captures it.
        /// </summary>
        private Frame CreateHalf(string textProperty, string descriptionProperty, bool value)
        {
            var text = new Label { HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            text.SetBinding(Label.TextProperty, new Binding(textProperty, source: this));
            var description = new Label { HorizontalTextAlignment = TextAlignment.Center, FontSize = 12 };
            description.SetBinding(Label.TextProperty, new Binding(descriptionProperty, source: this));

            var half = new Frame { CornerRadius = 8, Padding = new Thickness(4), Content = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { text, description } } };
            half.SetBinding(HeightRequestProperty, new Binding(nameof(ButtonHeight), source: this));
            half.SetBinding(Frame.HasShadowProperty, new Binding(nameof(HasShadow), source: this));

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // The selection changes before and regardless of CanExecute, so the look can move
                // even when the command refuses. Tapping the half that is already selected runs
                // Command again.
                isOn = value;
                UpdateState();
                // == true treats a null Command like one that cannot execute.
                if (Command?.CanExecute(value) == true)
                {
                    Command.Execute(value);
                }
            };
            half.GestureRecognizers.Add(tap);
            return half;
        }

        private void UpdateState()
        {
            // The selected half gets "Bubbles" and the other white.
            offHalf.BackgroundColor = isOn ? Color.White : StyleHelper.GetColor("Bubbles");
            onHalf.BackgroundColor = isOn ? StyleHelper.GetColor("Bubbles") : Color.White;
        }
    }
}
