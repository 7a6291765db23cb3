using System.Windows.Input;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// The tab of one manikin above the training timeline: its name, a battery warning when low,
    /// and a bar under the selected tab. Tapping the name runs TabClickCommand (rename).
    /// </summary>
    public class ManikinTabView : ContentView
    {
        /// <summary>
        /// Selection and the single-item flag both decide the colours, so either one re-runs
        /// UpdateState.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ManikinTabView), false, propertyChanged: (b, o, n) => ((ManikinTabView)b).UpdateState());
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ManikinTabView));
        /// <summary>
        /// Only toggles the battery icon; it does not affect the title or the bar.
        /// </summary>
        public static readonly BindableProperty IsLowBatteryProperty = BindableProperty.Create(nameof(IsLowBattery), typeof(bool), typeof(ManikinTabView), false);
        public static readonly BindableProperty IsSingleItemProperty = BindableProperty.Create(nameof(IsSingleItem), typeof(bool), typeof(ManikinTabView), false, propertyChanged: (b, o, n) => ((ManikinTabView)b).UpdateState());
        public static readonly BindableProperty TabClickCommandProperty = BindableProperty.Create(nameof(TabClickCommand), typeof(ICommand), typeof(ManikinTabView));

        private readonly Label titleLabel;
        private readonly BoxView selectionBar;

        public ManikinTabView()
        {
            // The warning icon is always red and sits left of the name.
            var battery = new TintedCachedImage { HeightRequest = 20, WidthRequest = 20, Source = "resource://SkillReporter.Forms.Resources.battery_low.svg", TintColor = StyleHelper.GetColor("Red") };
            battery.SetBinding(IsVisibleProperty, new Binding(nameof(IsLowBattery), source: this));

            // Long manikin names are cut at the end to stay on one line.
            titleLabel = new Label { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1 };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            var titleTap = new TapGestureRecognizer();
            // Only the name reacts to a tap, not the battery icon or the bar.
            titleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TabClickCommand), source: this));
            titleLabel.GestureRecognizers.Add(titleTap);

            // The bar always takes 3 in height, so selected and unselected tabs are the same
            // height.
            selectionBar = new BoxView { HeightRequest = 3, VerticalOptions = LayoutOptions.End };

            Content = new StackLayout
            {
                Spacing = 4,
                Padding = new Thickness(8, 4),
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 4, Children = { battery, titleLabel } },
                    selectionBar
                }
            };
            // Callbacks do not run for default values, so the unselected colours are set here.
            UpdateState();
        }

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsLowBattery { get => (bool)GetValue(IsLowBatteryProperty); set => SetValue(IsLowBatteryProperty, value); }
        public bool IsSingleItem { get => (bool)GetValue(IsSingleItemProperty); set => SetValue(IsSingleItemProperty, value); }
        public ICommand TabClickCommand { get => (ICommand)GetValue(TabClickCommandProperty); set => SetValue(TabClickCommandProperty, value); }

        /// <summary>
        /// A single manikin needs no selection mark.
        /// </summary>
        private void UpdateState()
        {
            // A selected single tab still gets the Primary title, but its bar stays transparent.
            var isMarked = IsSelected && !IsSingleItem;
            titleLabel.TextColor = StyleHelper.GetColor(IsSelected ? "Primary" : "DarkGray");
            // The bar is made transparent rather than hidden, so the layout does not shift when
            // selection moves.
            selectionBar.Color = isMarked ? StyleHelper.GetColor("Primary") : Color.Transparent;
        }
    }
}
