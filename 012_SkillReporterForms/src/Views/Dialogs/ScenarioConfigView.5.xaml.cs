using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class ScenarioConfigView : BasePopupPage<ScenarioConfigViewModel>
    {
        private DataTemplate CreateScenarioItemTemplate()
        {
            // The factory runs once per row, so every row gets its own views and looks its
            // resources up again.
            return new DataTemplate(() =>
            {
                var title = new Label
                {
                    Margin = new Thickness(0),
                    WidthRequest = 16,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("BoldMediumFontStyle"),
                    TextColor = (Color)FindResource("DarkPrimary")
                };
                // Binds to the row's item, so each scenario object must expose a Title property.
                title.SetBinding(Label.TextProperty, "Title");

                var secondScenario = new ImageScenarioView
                {
                    HeightRequest = 16,
                    WidthRequest = 16,
                    TintColor = (Color)FindResource("DarkPrimary")
                };
                // The value is fixed, not bound, so every row shows the same two icons whatever
                // its item.
                secondScenario.SetValue(ImageScenarioView.ValueProperty, "2");

                var thirdScenario = new ImageScenarioView
                {
                    HeightRequest = 16,
                    WidthRequest = 16,
                    TintColor = (Color)FindResource("DarkPrimary")
                };
                thirdScenario.SetValue(ImageScenarioView.ValueProperty, "3");

                var content = new StackLayout
                {
                    HeightRequest = 48,
                    Padding = new Thickness(8, 0, 8, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                content.Children.Add(title);
                content.Children.Add(secondScenario);
                content.Children.Add(thirdScenario);

                var item = new SelectableBackgroundView();
                item.SetValue(View.MarginProperty, new Thickness(0));
                item.SetValue(Layout.PaddingProperty, new Thickness(0));
                item.SetValue(VisualElement.BackgroundColorProperty, Color.White);
                // The row is passed in as MainContent, not added as a child.
                item.SetValue(SelectableBackgroundView.MainContentProperty, content);
                return item;
            });
        }

        /// <summary>
        /// Looks the key up in the page's own resources first, then in the application's, so a
        /// page-level entry overrides an app-wide one. Returns null when neither has it; the
        /// (Color) casts in the template then throw when unboxing, so "DarkPrimary" must exist in
        /// one of them.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
