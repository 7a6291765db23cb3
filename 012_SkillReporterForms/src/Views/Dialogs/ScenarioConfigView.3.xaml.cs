using Rg.Plugins.Popup.Pages;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class ScenarioConfigView : BasePopupPage<ScenarioConfigViewModel>
    {
        public ScenarioConfigView()
        {
            InitializeComponent();
        }

        private DataTemplate CreateScenarioItemTemplate()
        {
            // The factory runs once per row, so every row gets its own label, icons and
            // background. Views must not be shared between rows.
            return new DataTemplate(() =>
            {
                var titleLabel = new Label
                {
                    WidthRequest = 16d,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = FindResource<Style>("BoldMediumFontStyle"),
                    TextColor = FindResource<Color>("DarkPrimary")
                };
                // Bound by name to the row's binding context, so each item needs a Title property.
                titleLabel.SetBinding(Label.TextProperty, "Title");

                var content = new StackLayout
                {
                    HeightRequest = 48d,
                    Padding = new Thickness(8d, 0d, 8d, 0d),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d
                };
                // The order of adding sets the order on screen, from left to right: the title
                // first, then the icons.
                content.Children.Add(titleLabel);
                content.Children.Add(CreateScenarioImage("2"));
                content.Children.Add(CreateScenarioImage("0"));
                content.Children.Add(CreateScenarioImage("2"));
                content.Children.Add(CreateScenarioImage("0"));
                content.Children.Add(CreateScenarioImage("1"));

                var background = new SelectableBackgroundView
                {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    BackgroundColor = Color.White
                };
                // The row layout is hosted inside the selectable background, which is returned as
                // the row's root view.
                background.SetValue(SelectableBackgroundView.MainContentProperty, content);
                return background;
            });
        }

        private static ImageScenarioView CreateScenarioImage(string value)
        {
            var image = new ImageScenarioView
            {
                HeightRequest = 16d,
                WidthRequest = 16d
            };
            image.SetValue(ImageScenarioView.ValueProperty, value);
            return image;
        }

        /// <summary>
        /// Looks in the page's own resources first, so a page-level key overrides the
        /// application-wide one of the same name. If neither has the key, the default of T is
        /// returned. A stored value of another type makes the cast throw.
        /// </summary>
        private T FindResource<T>(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }

            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }

            return default(T);
        }
    }
}
