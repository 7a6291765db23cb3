using SkillReporter.Core.Models;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Messengers;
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
        /// <summary>
        /// The lambda runs once per displayed item, so each row gets its own label and icon views.
        /// Icons appear left to right in argument order.
        /// </summary>
        internal static readonly DataTemplate FiveStepScenarioTemplate = new DataTemplate(() => CreateScenarioItem(
            CreateScenarioIcon("1", 16d),
            CreateScenarioIcon("0", 16d),
            CreateScenarioIcon("2", 16d),
            CreateScenarioIcon("0", 16d),
            CreateScenarioIcon("1", 16d)));

        /// <summary>
        /// The last icon is 20 wide instead of 16, so this row's icons span 52 instead of 48.
        /// </summary>
        internal static readonly DataTemplate ThreeStepScenarioTemplate = new DataTemplate(() => CreateScenarioItem(
            CreateScenarioIcon("2", 16d),
            CreateScenarioIcon("0", 16d),
            CreateScenarioIcon("1", 20d)));

        public ScenarioConfigView()
        {
            InitializeComponent();

            // Half-transparent black dims the page behind the popup.
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.50);
        }

        private static View CreateScenarioItem(params View[] icons)
        {
            var title = new Label
            {
                Margin = new Thickness(0),
                WidthRequest = 16d,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Dynamic resources follow later changes to the resource dictionaries, unlike a
            // one-time lookup.
            title.SetDynamicResource(VisualElement.StyleProperty, "BoldMediumFontStyle");
            // Resolved against the item's BindingContext, which is the row's data object.
            title.SetBinding(Label.TextProperty, "Title");
            title.SetDynamicResource(Label.TextColorProperty, "DarkPrimary");

            // Zero spacing keeps the title and icons touching. Only the 8-unit side padding
            // separates them from the edges.
            var row = new StackLayout
            {
                HeightRequest = 48d,
                Padding = new Thickness(8, 0, 8, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };
            row.Children.Add(title);
            // A call with no icons still yields a row holding just the title.
            foreach (var icon in icons)
            {
                row.Children.Add(icon);
            }

            var item = new SelectableBackgroundView();
            item.SetValue(View.MarginProperty, new Thickness(0));
            item.SetValue(Layout.PaddingProperty, new Thickness(0));
            item.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            item.SetValue(SelectableBackgroundView.MainContentProperty, row);
            return item;
        }

        private static View CreateScenarioIcon(string value, double width)
        {
            var icon = new ImageScenarioView
            {
                HeightRequest = 16d,
                WidthRequest = width
            };
            icon.SetValue(ImageScenarioView.ValueProperty, value);
            return icon;
        }
    }
}
