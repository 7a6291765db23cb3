/*
 * Builds in code a popup where the user picks one of six scenarios and a pause duration, using
 * binding paths that name view-model members. InitializeComponent registers six row templates and
 * a ScenarioIconTemplateSelector that picks one per item. It then lays out a two-column
 * CollectionView, an OnOffButton, a close button and a busy overlay inside a fixed 303 by 384
 * card. Each row is a SelectableBackgroundView holding a bound title followed by ImageScenarioView
 * icons. An implicit style maps the item's visual states onto its IsToggled property, which is how
 * the selected row is highlighted.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.DataTemplateSelectors;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Strings = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class ScenarioConfigView : BasePopupPage<ScenarioConfigViewModel>
    {
        private ScenarioConfigView MainContainer;

        /// <summary>
        /// Shared by every page instance, but the lambda runs again on each CreateContent call, so
        /// every row gets its own new title and icons. It holds five icons with values 1, 0, 2, 0,
        /// 1, all 16 wide.
        /// </summary>
        internal static readonly DataTemplate FiveStepScenarioTemplate = new DataTemplate(() => CreateScenarioItem(
            CreateScenarioIcon("1", 16d),
            CreateScenarioIcon("0", 16d),
            CreateScenarioIcon("2", 16d),
            CreateScenarioIcon("0", 16d),
            CreateScenarioIcon("1", 16d)));

        /// <summary>
        /// Built the same way with three icons, 2, 0 and 1; the last icon is 20 wide instead of 16.
        /// </summary>
        internal static readonly DataTemplate ThreeStepScenarioTemplate = new DataTemplate(() => CreateScenarioItem(
            CreateScenarioIcon("2", 16d),
            CreateScenarioIcon("0", 16d),
            CreateScenarioIcon("1", 20d)));

        public ScenarioConfigView()
        {
            InitializeComponent();
            // Set after InitializeComponent; the 0.50 alpha dims everything behind the card with
            // half-opaque black.
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.50);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// The grid has no rows or columns, so content, close button and busy overlay share one
        /// cell and stack in the order they are added. The close button sits top-right over the
        /// list, and the overlay, added last, covers both while IsBusy is true. The keyless style
        /// is implicit and applies to every SelectableBackgroundView on the page, which is the root
        /// of each row. SelectedItem binds two-way to Scenario by default, so selection can also be
        /// set from the view model.
        /// </summary>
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
        /// Each state only sets IsToggled. InitializeComponent gives false to None and Normal and
        /// true to Selected, Focused and Highlighted, so a row stays toggled while its item is
        /// selected.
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
        /// Reads only the application dictionary, not the page's, and needs Application.Current to
        /// be set. A missing key yields default(T): a null style or default(Color). A value stored
        /// under the key with another type throws InvalidCastException.
        /// </summary>
        private static T GetStaticResource<T>(string key)
        {
            return Application.Current.Resources.TryGetValue(key, out var value) ? (T)value : default(T);
        }

        /// <summary>
        /// Row factories for the six scenarios, in the order of AedScenarioType (Scenario01 to
        /// Scenario06); each icon stands for one step of the scenario.
        /// </summary>
        private object LoadFirstScenarioTemplate() => CreateScenarioItemTemplate().CreateContent();

        /// <summary>
        /// The second and third rows reuse the static templates above; the first, fourth and fifth
        /// build a new DataTemplate on every call before creating its content.
        /// </summary>
        private object LoadSecondScenarioTemplate() => FiveStepScenarioTemplate.CreateContent();

        private object LoadThirdScenarioTemplate() => ThreeStepScenarioTemplate.CreateContent();

        private object LoadFourScenarioTemplate() => CreateFourScenarioItemTemplate().CreateContent();

        private object LoadFiveScenarioTemplate() => CreateFiveScenarioItemTemplate().CreateContent();

        /// <summary>
        /// Returns the row view directly instead of going through a DataTemplate; the selector
        /// still sees it as a template loader.
        /// </summary>
        private object LoadSixScenarioTemplate() => CreateScenarioItemView();

        /// <summary>
        /// Icons 2, 0, 2, 0, 1, untinted. Style and colour are read once per row through
        /// FindResource, so they do not follow later resource changes.
        /// </summary>
        private DataTemplate CreateScenarioItemTemplate()
        {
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
                // The path is resolved against the item that the CollectionView sets as the row's
                // BindingContext.
                titleLabel.SetBinding(Label.TextProperty, "Title");

                var content = new StackLayout
                {
                    HeightRequest = 48d,
                    Padding = new Thickness(8d, 0d, 8d, 0d),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d
                };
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
                background.SetValue(SelectableBackgroundView.MainContentProperty, content);
                return background;
            });
        }

        /// <summary>
        /// Fixed at 16 by 16 with no tint, unlike the icons in the fourth to sixth rows.
        /// </summary>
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
        /// Checks the page dictionary first and then the application one, so a page key hides an
        /// application key with the same name. On a miss in both it returns default(T) instead of
        /// throwing.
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

        /// <summary>
        /// Static so that the static templates can use it. Icons are passed in and added after the
        /// title, so any count of icons gives the same row shape.
        /// </summary>
        private static View CreateScenarioItem(params View[] icons)
        {
            var title = new Label
            {
                Margin = new Thickness(0),
                WidthRequest = 16d,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // A static method has no page to search, so the style and colour are attached by key.
            // They resolve once the row joins the visual tree and follow later changes to those
            // resources.
            title.SetDynamicResource(VisualElement.StyleProperty, "BoldMediumFontStyle");
            title.SetBinding(Label.TextProperty, "Title");
            title.SetDynamicResource(Label.TextColorProperty, "DarkPrimary");

            var row = new StackLayout
            {
                HeightRequest = 48d,
                Padding = new Thickness(8, 0, 8, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };
            row.Children.Add(title);
            // Icons keep the argument order, from left to right after the title.
            foreach (var icon in icons)
            {
                row.Children.Add(icon);
            }

            var item = new SelectableBackgroundView();
            item.SetValue(View.MarginProperty, new Thickness(0));
            item.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
            item.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            item.SetValue(SelectableBackgroundView.MainContentProperty, row);
            return item;
        }

        /// <summary>
        /// The width is a parameter because the three-step template widens its last icon to 20.
        /// </summary>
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

        /// <summary>
        /// Two tinted icons with values 2 and 3. If DarkPrimary is missing, FindResource returns
        /// null and the (Color) unboxing throws NullReferenceException; a missing style only gives
        /// a null Style.
        /// </summary>
        private DataTemplate CreateFourScenarioItemTemplate()
        {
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
                title.SetBinding(Label.TextProperty, "Title");

                var secondScenario = new ImageScenarioView
                {
                    HeightRequest = 16,
                    WidthRequest = 16,
                    TintColor = (Color)FindResource("DarkPrimary")
                };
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
                item.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
                item.SetValue(VisualElement.BackgroundColorProperty, Color.White);
                item.SetValue(SelectableBackgroundView.MainContentProperty, content);
                return item;
            });
        }

        /// <summary>
        /// Same lookup order as the generic version but untyped, returning null on a miss in both
        /// dictionaries.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }

        /// <summary>
        /// Same layout as the fourth row but with icon values 1 and 3, both tinted DarkPrimary.
        /// </summary>
        private DataTemplate CreateFiveScenarioItemTemplate()
        {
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
                content.Children.Add(titleLabel);
                content.Children.Add(firstImage);
                content.Children.Add(secondImage);

                var background = new SelectableBackgroundView
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };
                background.SetValue(SelectableBackgroundView.MainContentProperty, content);
                return background;
            });
        }

		/// <summary>
		/// The generic FindResource is used here, so a missing DarkPrimary yields default(Color)
		/// instead of throwing as the (Color) casts in the fourth and fifth rows do.
		/// </summary>
		private View CreateScenarioItemView()
		{
			var content = new StackLayout
			{
				HeightRequest = 48d,
				Padding = new Thickness(8d, 0d, 8d, 0d),
				Orientation = StackOrientation.Horizontal,
				Spacing = 0d
			};

			var title = new Label
			{
				Margin = new Thickness(0d),
				WidthRequest = 16d,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Style = FindResource<Style>("BoldMediumFontStyle"),
				TextColor = FindResource<Color>("DarkPrimary")
			};
			title.SetBinding(Label.TextProperty, "Title");
			content.Children.Add(title);

			// The array order sets the icons from left to right: 4, 0, 2, 0, 1, each 16 by 16 and
			// tinted.
			foreach (var value in new[] { "4", "0", "2", "0", "1" })
			{
				var icon = new ImageScenarioView
				{
					HeightRequest = 16d,
					WidthRequest = 16d
				};
				icon.TintColor = FindResource<Color>("DarkPrimary");
				icon.SetValue(ImageScenarioView.ValueProperty, value);
				content.Children.Add(icon);
			}

			var background = new SelectableBackgroundView
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),
				BackgroundColor = Color.White
			};
			background.SetValue(SelectableBackgroundView.MainContentProperty, content);
			return background;
		}

    }
}
