namespace SkillReporter.Forms.Views.Dialogs
{
    using Components;
    using Core.Presentation.Dialogs;
    using Core.Presentation.Localization;
    using DataTemplateSelectors;
    using FFImageLoading.Forms;
    using Presenters.Attributes;
    using Base;
    using Rg.Plugins.Popup.Animations;
    using Rg.Plugins.Popup.Enums;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Strings = SkillReporter.Core.Presentation.Localization.Resources;

    [XamlCompilation(XamlCompilationOptions.Compile)]

    [MvxPopUpPage]
    public partial class ScenarioConfigView : BasePopupPage<ScenarioConfigViewModel>
    {
        private void InitializeComponent()
        {
            MainContainer = this;

            CloseWhenBackgroundIsClicked = true;
            Animation = new ScaleAnimation
            {
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8
            };

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(CreateToggleState("None", false));
            commonStates.States.Add(CreateToggleState("Normal", false));
            commonStates.States.Add(CreateToggleState("Selected", true));
            commonStates.States.Add(CreateToggleState("Focused", true));
            commonStates.States.Add(CreateToggleState("Highlighted", true));

            var visualStateGroups = new VisualStateGroupList { commonStates };

            var selectableBackgroundStyle = new Style(typeof(SelectableBackgroundView));
            selectableBackgroundStyle.Setters.Add(new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = visualStateGroups
            });
            Resources.Add(selectableBackgroundStyle);

            var firstScenarioTemplate = new DataTemplate(LoadFirstScenarioTemplate);
            Resources.Add("FirstScenarioTemplate", firstScenarioTemplate);
            var secondScenarioTemplate = new DataTemplate(LoadSecondScenarioTemplate);
            Resources.Add("SecondScenarioTemplate", secondScenarioTemplate);
            var thirdScenarioTemplate = new DataTemplate(LoadThirdScenarioTemplate);
            Resources.Add("ThirdScenarioTemplate", thirdScenarioTemplate);
            var fourScenarioTemplate = new DataTemplate(LoadFourScenarioTemplate);
            Resources.Add("FourScenarioTemplate", fourScenarioTemplate);
            var fiveScenarioTemplate = new DataTemplate(LoadFiveScenarioTemplate);
            Resources.Add("FiveScenarioTemplate", fiveScenarioTemplate);
            var sixScenarioTemplate = new DataTemplate(LoadSixScenarioTemplate);
            Resources.Add("SixScenarioTemplate", sixScenarioTemplate);

            var scenarioIconSelector = new ScenarioIconTemplateSelector
            {
                FirstDataTemplate = firstScenarioTemplate,
                FiveDataTemplate = fiveScenarioTemplate,
                FourDataTemplate = fourScenarioTemplate,
                SecondDataTemplate = secondScenarioTemplate,
                SixDataTemplate = sixScenarioTemplate,
                ThirdDataTemplate = thirdScenarioTemplate
            };
            Resources.Add("ScenarioIconSelector", scenarioIconSelector);

            var scenariosLabel = new Label
            {
                Margin = new Thickness(16, 17, 16, 0),
                Style = GetStaticResource<Style>("MicroFontStyle"),
                TextColor = GetStaticResource<Color>("DarkGray"),
                Text = Strings.ScenarioConfigView_Scenarios
            };

            var scenariosView = new CollectionView
            {
                VerticalOptions = LayoutOptions.Start,
                ItemTemplate = scenarioIconSelector,
                ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical),
                SelectionMode = SelectionMode.Single
            };
            scenariosView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SenariosItemSource"));
            scenariosView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("Scenario"));
            scenariosView.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, new Binding("SelectScenarioCommand"));

            var durationLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(16, 15, 16, 10),
                Style = GetStaticResource<Style>("MicroFontStyle"),
                TextColor = GetStaticResource<Color>("DarkGray"),
                Text = Strings.ScenarioConfigView_Cpr_Duration
            };

            var durationButton = new OnOffButton
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(16, 16, 16, 20)
            };
            durationButton.SetValue(OnOffButton.ButtonHeightProperty, 48);
            durationButton.SetValue(OnOffButton.HasShadowProperty, true);
            durationButton.SetBinding(OnOffButton.CommandProperty, new Binding("SetPauseDurationCommand"));
            durationButton.SetValue(OnOffButton.OffDescriptionProperty, Strings.ScenarioConfigView_International);
            durationButton.SetValue(OnOffButton.OffTextProperty, Strings.ScenarioConfigView_Two_Min);
            durationButton.SetValue(OnOffButton.OnDescriptionProperty, Strings.ScenarioConfigView_Norwegian);
            durationButton.SetValue(OnOffButton.OnTextProperty, Strings.ScenarioConfigView_Three_Min);

            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            contentLayout.Children.Add(scenariosLabel);
            contentLayout.Children.Add(scenariosView);
            contentLayout.Children.Add(durationLabel);
            contentLayout.Children.Add(durationButton);

            var closeButton = new AppImageButton
            {
                HeightRequest = 48,
                WidthRequest = 48,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                ImageTintColor = GetStaticResource<Color>("DarkPrimary")
            };
            closeButton.SetValue(AppImageButton.ImageSourceProperty, "resource://SkillReporter.Forms.Resources.cross.svg");
            closeButton.SetBinding(AppImageButton.CommandProperty, new Binding("NegativeTapCommand"));

            var busyIndicator = new ActivityIndicator
            {
                HeightRequest = 48,
                WidthRequest = 48,
                HorizontalOptions = LayoutOptions.Center,
                Color = GetStaticResource<Color>("Primary"),
                IsRunning = true
            };

            var busyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = GetStaticResource<Style>("MicroFontStyle"),
                TextColor = GetStaticResource<Color>("DustyGray"),
                Text = Strings.AedControlView_Applying_Settings
            };

            var busyLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Spacing = 36
            };
            busyLayout.Children.Add(busyIndicator);
            busyLayout.Children.Add(busyLabel);

            var busyCard = new Frame
            {
                WidthRequest = 248,
                HeightRequest = 288,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 16,
                Padding = new Thickness(0),
                HasShadow = false,
                Content = busyLayout
            };

            var busyOverlay = new Frame
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HasShadow = false,
                BackgroundColor = GetStaticResource<Color>("GrayOpacity25"),
                Content = busyCard
            };
            busyOverlay.SetBinding(IsVisibleProperty, new Binding("IsBusy"));

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            grid.Children.Add(contentLayout);
            grid.Children.Add(closeButton);
            grid.Children.Add(busyOverlay);

            Content = new Frame
            {
                WidthRequest = 303,
                HeightRequest = 384,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                CornerRadius = 16,
                Padding = new Thickness(0),
                HasShadow = false,
                Content = grid
            };
        }

        /// <summary>
        /// Builds one state of the shared CommonStates group; "Selected", "Focused" and
        /// "Highlighted" turn the selectable background on, "None" and "Normal" turn it off.
        /// </summary>
        private static VisualState CreateToggleState(string name, bool isToggled)
        {
            var state = new VisualState { Name = name };
            state.Setters.Add(new Setter
            {
                Property = SelectableBackgroundView.IsToggledProperty,
                Value = isToggled
            });
            return state;
        }

        /// <summary>
        /// Looks the key up in the application-wide resources only, not this page's. A missing key
        /// or an app with no such resource yields default(T), so colors fall back to Color.Default
        /// and styles to null; a value of another type throws InvalidCastException.
        /// </summary>
        private static T GetStaticResource<T>(string key)
        {
            return Application.Current.Resources.TryGetValue(key, out var value) ? (T)value : default(T);
        }
    }
}
