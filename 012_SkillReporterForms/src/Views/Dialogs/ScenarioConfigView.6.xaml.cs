using SkillReporter.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Models.SkillsSession;
using SkillReporter.Core.Presentation.Dialogs;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class ScenarioConfigView : BasePopupPage<ScenarioConfigViewModel>
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private DataTemplate CreateScenarioItemTemplate()
        {
            // The factory runs once per realised row, so every row gets its own label, icons and
            // background rather than sharing instances.
            return new DataTemplate(() =>
            {
                var titleLabel = new Label
                {
                    Margin = new Thickness(0),
                    WidthRequest = 16,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("BoldMediumFontStyle"),
                    TextColor = (Color)FindResource("DarkPrimary")
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");

                var firstImage = new ImageScenarioView
                {
                    HeightRequest = 16,
                    WidthRequest = 16,
                    TintColor = (Color)FindResource("DarkPrimary")
                };
                // Each icon is told which scenario value to show; this row always pairs "1" with
                // "3".
                firstImage.SetValue(ImageScenarioView.ValueProperty, "1");

                var secondImage = new ImageScenarioView
                {
                    HeightRequest = 16,
                    WidthRequest = 16,
                    TintColor = (Color)FindResource("DarkPrimary")
                };
                secondImage.SetValue(ImageScenarioView.ValueProperty, "3");

                var content = new StackLayout
                {
                    HeightRequest = 48,
                    Padding = new Thickness(8, 0, 8, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                // Children are laid out left to right in insertion order, so the title sits before
                // the two icons.
                content.Children.Add(titleLabel);
                content.Children.Add(firstImage);
                content.Children.Add(secondImage);

                var background = new SelectableBackgroundView
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };
                // The row layout is handed to the selectable background, which is what the list
                // actually displays for each item.
                background.SetValue(SelectableBackgroundView.MainContentProperty, content);
                return background;
            });
        }

        /// <summary>
        /// Looks a key up in the page's own resources first, so a page-level entry overrides an
        /// application-wide one with the same key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Falls back to the application dictionary; its indexer throws KeyNotFoundException
            // when the key exists in neither place.
            return Application.Current.Resources[key];
        }
	}
}
