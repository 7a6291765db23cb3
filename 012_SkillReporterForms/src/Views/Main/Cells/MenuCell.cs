using System.Windows.Input;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Enums;
using Xamarin.Forms;

namespace SkillReporter.Forms.Views.Main.Cells
{
    /// <summary>
    /// One entry of the side menu; tapping it runs Command with the entry's item. The selected
    /// entry is highlighted, a disabled one greyed.
    /// </summary>
    public class MenuCell : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuCell));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuCell));
        /// <summary>
        /// Only IsSelected refreshes the look on change; IsEnabled is handled in OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(MenuCell), false, propertyChanged: (b, o, n) => ((MenuCell)b).UpdateState());
        public static readonly BindableProperty MenuTypeProperty = BindableProperty.Create(nameof(MenuType), typeof(MenuType), typeof(MenuCell), MenuType.Training);

        private readonly Label label;

        public MenuCell()
        {
            // Fixed height and side padding give every menu entry the same size.
            HeightRequest = 48;
            Padding = new Thickness(24, 0);
            // The label is created before UpdateState runs, because UpdateState styles it.
            label = new Label { VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            Content = label;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // The cell's IsEnabled is checked as well as CanExecute, so a disabled entry
                // ignores taps even when its command could run. The item itself is the parameter.
                if (IsEnabled && Command?.CanExecute(BindingContext) == true)
                {
                    Command.Execute(BindingContext);
                }
            };
            GestureRecognizers.Add(tap);
            // Applies the unselected, enabled look before any binding sets a value.
            UpdateState();
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public MenuType MenuType { get => (MenuType)GetValue(MenuTypeProperty); set => SetValue(MenuTypeProperty, value); }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // IsEnabled is a base property without a change callback of this class, so its change
            // is caught here.
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                UpdateState();
            }
        }

        private void UpdateState()
        {
            // The greyed text wins over the selected colour, but a disabled selected entry still
            // gets the highlight background.
            BackgroundColor = IsSelected ? StyleHelper.GetColor("Bubbles") : Color.Transparent;
            label.TextColor = !IsEnabled ? StyleHelper.GetColor("DustyGray") : StyleHelper.GetColor(IsSelected ? "Primary" : "Black");
            label.FontAttributes = IsSelected ? FontAttributes.Bold : FontAttributes.None;
        }
    }
}
