/*
 * Rebuilds the grid layout of a modal AED control screen in code whenever the screen is sized or
 * its view model arrives, with one arrangement for phones and separate ones for tablets in
 * landscape and portrait. InitializeUI is the single entry point: OnViewModelSet and
 * OnSizeAllocated call it, and it picks the phone or tablet path by device idiom. The tablet path
 * then splits on orientation and on the view model's IsOnlyAed flag. Each path writes a fraction
 * into cellFlexBasis and applies it, with a shared margin, to every device cell. The child-added
 * handler reads the same field, so cells created later match. While the page is visible, a view
 * model subscription re-runs the phone layout when IsAnySelected changes in portrait.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.AedControl;
using SkillReporter.Forms.Views.Base;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.Xaml;
using SkillReporter.Forms.Views.AedControl.Items;

namespace SkillReporter.Forms.Views.AedControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class AedControlView : MvxNestableContentView<AedControlViewModel>
    {
        /// <summary>
        /// Orientation the last layout pass was built for, and null until the first pass. The
        /// tablet path compares against it so it can skip rebuilding when the orientation has not
        /// changed; the phone path also updates it.
        /// </summary>
        private DisplayOrientation? currentOrientation;
        /// <summary>
        /// Share of the device FlexLayout's width that each cell takes, as a relative basis: 0.5
        /// gives two cells per line and 0.33 gives three. Every layout branch writes it before
        /// cells are updated, and the child-added handler reads it again.
        /// </summary>
        private float cellFlexBasis;

        /// <summary>
        /// Margin shared by every device cell, applied both in layout passes and when a cell is
        /// added.
        /// </summary>
        private static Thickness CellMargin = new Thickness(8);

        public AedControlView()
        {
            InitializeComponent();

            // Cells are built in code instead of from a XAML template. Each one gets its own
            // NameScope, so named elements inside one cell are looked up in that cell's scope
            // rather than in a shared one.
            BindableLayout.SetItemTemplate(this.DevicesCollectionLayout, new DataTemplate(() =>
            {
                var cell = new AedControlItemCell();

                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, new Xamarin.Forms.Internals.NameScope());

                return cell;
            }));
        }

        /// <summary>
        /// Runs the layout as soon as the view model exists. The tablet path returns early while
        /// ViewModel is null, so size passes that happen before this point do nothing on tablets.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            InitializeUI();
        }

        /// <summary>
        /// Every size change, including rotation, re-runs the layout. The phone path rebuilds every
        /// time, while the tablet path rebuilds only when the orientation has changed.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            InitializeUI();
        }

        /// <summary>
        /// Detaches the handler added in OnAppearing, so IsAnySelected changes stop re-running the
        /// phone layout once the page is hidden. Appear and disappear calls must stay paired, or
        /// the handler would be attached more than once.
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();

            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        /// <summary>
        /// Subscribes before the base call. ViewModel must already be set here, because it is
        /// dereferenced without a null check.
        /// </summary>
        public override void OnAppearing()
        {
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;

            base.OnAppearing();
        }

        /// <summary>
        /// Idiom alone picks the path: anything that is not a phone takes the tablet layout.
        /// </summary>
        private void InitializeUI()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                InitializePhoneContainer();
            }
            else
            {
                InitializeTabletContainer();
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsAnySelected on a phone held in portrait matters here, because that is the one
            // layout whose shape depends on it, through the devices row span. Other properties,
            // tablets and landscape phones return at this point.
            if (e.PropertyName != nameof(ViewModel.IsAnySelected) || DeviceInfo.Idiom != DeviceIdiom.Phone || DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Portrait)
            {
                return;
            }

            InitializePhoneContainer();
        }

        /// <summary>
        /// Unlike the tablet path, this has no orientation guard, so it rebuilds fully on every
        /// call. That keeps the row span that depends on IsAnySelected current.
        /// </summary>
        private void InitializePhoneContainer()
        {
            cellFlexBasis = 0.5f;
            SoundImage.HeightRequest = 24;
            SoundImage.WidthRequest = 24;

            // Recorded so the tablet guard treats the current orientation as already laid out.
            currentOrientation = DeviceDisplay.MainDisplayInfo.Orientation;

            switch (currentOrientation)
            {
                // Landscape phone: a 56-unit header row spans two equal columns, with devices on
                // the left and action controls on the right below it. The loading and
                // empty-devices overlays span both rows and both columns, so they cover the whole
                // grid.
                case DisplayOrientation.Landscape:
                    {
                        FirstLineContainer.Margin = new Thickness(left: 0, top: 4, right: 0, bottom: 4);
                        VolumeContainer.Margin = new Thickness(left: 0, top: 0, right: 10, bottom: 0);


                        MainContainer.RowDefinitions = RowsFromString("56, *");
                        MainContainer.ColumnDefinitions = ColumnsFromString("1*, 1*");

                        Grid.SetRow(SelectionContainer, 0);
                        Grid.SetColumn(SelectionContainer, 0);
                        Grid.SetColumnSpan(SelectionContainer, 2);

                        Grid.SetRow(DevicesContainer, 1);
                        Grid.SetColumn(DevicesContainer, 0);
                        Grid.SetRowSpan(DevicesContainer, 1);

                        Grid.SetRow(ActionControlContainer, 1);
                        Grid.SetColumn(ActionControlContainer, 1);


                        Grid.SetRow(LoadingContainer, 0);
                        Grid.SetColumn(LoadingContainer, 0);
                        Grid.SetRowSpan(LoadingContainer, 2);
                        Grid.SetColumnSpan(LoadingContainer, 2);


                        Grid.SetRow(EmptyDevicesContainer, 0);
                        Grid.SetColumn(EmptyDevicesContainer, 0);
                        Grid.SetRowSpan(EmptyDevicesContainer, 2);
                        Grid.SetColumnSpan(EmptyDevicesContainer, 2);

                        break;
                    }
                // Portrait, and any orientation other than Landscape: one column holding a header
                // row, a flexible devices row and a fixed 290-unit action row. The overlays span
                // all three rows.
                default:
                    {
                        FirstLineContainer.Margin = DeviceInfo.Platform == DevicePlatform.Android
                            ? new Thickness(left: 0, top: 8, right: 0, bottom: 12)
                            : new Thickness(left: 0, top: 10, right: 0, bottom: 18);
                        VolumeContainer.Margin = new Thickness(left: 0, top: 0, right: 10, bottom: 0);

                        MainContainer.RowDefinitions = RowsFromString("56, *, 290");
                        MainContainer.ColumnDefinitions = ColumnsFromString("*");

                        Grid.SetRow(SelectionContainer, 0);
                        Grid.SetColumn(SelectionContainer, 0);
                        Grid.SetColumnSpan(SelectionContainer, 1);

                        Grid.SetRow(DevicesContainer, 1);
                        Grid.SetColumn(DevicesContainer, 0);
                        // The ?? is evaluated before the conditional. With no view model, or with
                        // a selection, the devices span row 1 only. With IsAnySelected false they
                        // span rows 1 and 2, taking over the 290-unit row where the action
                        // controls also sit.
                        var devicesContainerRowSpan = ViewModel?.IsAnySelected ?? true ? 1 : 2;
                        Grid.SetRowSpan(DevicesContainer, devicesContainerRowSpan);

                        Grid.SetRow(ActionControlContainer, 2);
                        Grid.SetColumn(ActionControlContainer, 0);

                        Grid.SetRow(LoadingContainer, 0);
                        Grid.SetColumn(LoadingContainer, 0);
                        Grid.SetRowSpan(LoadingContainer, 3);
                        Grid.SetColumnSpan(LoadingContainer, 1);


                        Grid.SetRow(EmptyDevicesContainer, 0);
                        Grid.SetColumn(EmptyDevicesContainer, 0);
                        Grid.SetRowSpan(EmptyDevicesContainer, 3);
                        Grid.SetColumnSpan(EmptyDevicesContainer, 1);

                        break;
                    }
            }

            // The settings below apply to both phone orientations. This corner radius rounds only
            // the top-left and top-right corners of the action panel.
            ActionControlContainer.CornerRadius = new CornerRadius(24, 24, 0, 0);
            TitleLabel.Margin = new Thickness(0, 8, 0, 0);

            FirstLineContainer.Orientation = StackOrientation.Horizontal;
            FirstLineContainer.Spacing = 24;
            SecondLineContainer.Padding = new Thickness(24, 0, 24, 0);
            SecondLineContainer.RowSpacing = 8;
            ScenarioAndPadsContainer.ColumnSpacing = 28;

            // Restyles the cells already present. Every child is treated as an AedControlItemCell,
            // because the cast result is dereferenced directly.
            DevicesCollectionLayout.Children.ForEach(i =>
            {
                (i as AedControlItemCell).Margin = CellMargin;
                FlexLayout.SetBasis(i as AedControlItemCell, new FlexBasis(cellFlexBasis, true));
            });
        }

        /// <summary>
        /// Returns early when the view model is missing or when the screen orientation equals the
        /// one last laid out, so repeated size passes without a rotation do nothing. Because of
        /// this guard, a change to IsOnlyAed on its own does not start a new tablet layout.
        /// </summary>
        private void InitializeTabletContainer()
        {
            if (currentOrientation == DeviceDisplay.MainDisplayInfo.Orientation || ViewModel is null)
            {
                return;
            }

            // Stored before building, so later calls with the same orientation hit the guard.
            currentOrientation = DeviceDisplay.MainDisplayInfo.Orientation;

            switch (currentOrientation)
            {
                case DisplayOrientation.Landscape:
                    {
                        InitializeTabletLandscape();
                        break;
                    }
                default:
                    {
                        InitializeTabletPortrait();
                        break;
                    }
            }
        }

        /// <summary>
        /// Two landscape tablet arrangements. With IsOnlyAed, the action panel becomes a right-hand
        /// column beside selection and devices; otherwise everything stacks in one column. The
        /// first branch returns after restyling the cells, so the code after it runs only for the
        /// second arrangement.
        /// </summary>
        private void InitializeTabletLandscape()
        {
            if (ViewModel.IsOnlyAed)
            {
                cellFlexBasis = 0.5f;
                SoundImage.HeightRequest = 32;
                SoundImage.WidthRequest = 32;

                // The columns split 3:2. For example, a 1000-unit wide grid gives selection and
                // devices 600 units and the action panel 400.
                MainContainer.ColumnDefinitions = ColumnsFromString("3*, 2*");
                MainContainer.RowDefinitions = RowsFromString("Auto, *");

                Grid.SetRow(SelectionContainer, 0);
                Grid.SetColumn(SelectionContainer, 0);

                Grid.SetRow(DevicesContainer, 1);
                Grid.SetColumn(DevicesContainer, 0);

                Grid.SetRow(ActionControlContainer, 0);
                Grid.SetColumn(ActionControlContainer, 1);
                // The action panel spans both rows, so it runs the full height of the right
                // column.
                Grid.SetRowSpan(ActionControlContainer, 2);


                Grid.SetRow(LoadingContainer, 0);
                Grid.SetColumn(LoadingContainer, 0);
                Grid.SetRowSpan(LoadingContainer, 2);
                Grid.SetColumnSpan(LoadingContainer, 2);


                Grid.SetRow(EmptyDevicesContainer, 0);
                Grid.SetColumn(EmptyDevicesContainer, 0);
                Grid.SetRowSpan(EmptyDevicesContainer, 2);
                Grid.SetColumnSpan(EmptyDevicesContainer, 2);


                SelectionContainer.Margin = new Thickness(128, 52, 96, 0);
                DevicesContainer.Margin = new Thickness(106, 0, 68, 0);
                ActionControlContainer.Margin = new Thickness(0, 32, 0, 0);

                // Rounds only the top-left corner of the panel.
                ActionControlContainer.CornerRadius = new CornerRadius(24, 0, 0, 0);
                TitleLabel.Margin = new Thickness(0, 24, 0, 0);

                FirstLineContainer.Padding = new Thickness(24, 40, 24, 60);
                FirstLineContainer.Orientation = StackOrientation.Vertical;
                FirstLineContainer.Spacing = 48;

                SecondLineContainer.Padding = new Thickness(24, 0, 24, 0);
                SecondLineContainer.RowSpacing = 28;
                ScenarioAndPadsContainer.ColumnSpacing = 40;

                StopScenarioButton.WidthRequest = 48;
                StopScenarioButton.HeightRequest = 48;
                // A corner radius of half the 48-unit size makes the button round; the same holds
                // for 36 and 18 in the other branches.
                StopScenarioButton.CornerRadius = 24;
                StopScenarioButton.ImageHeightRequest = 32;
                StopScenarioButton.ImageWidthRequest = 32;

                PadsButton.WidthRequest = 48;
                PadsButton.HeightRequest = 48;
                PadsButton.CornerRadius = 24;
                PadsButton.ImageHeightRequest = 32;
                PadsButton.ImageWidthRequest = 32;

                DevicesCollectionLayout.Children.ForEach(i =>
                {
                    (i as AedControlItemCell).Margin = CellMargin;
                    FlexLayout.SetBasis(i as AedControlItemCell, new FlexBasis(cellFlexBasis, true));
                });

                return;
            }

            // Several AEDs in landscape: one column, with three cells per line.
            cellFlexBasis = 0.33f;
            SoundImage.HeightRequest = 24;
            SoundImage.WidthRequest = 24;

            MainContainer.ColumnDefinitions = ColumnsFromString("*");
            // The selection row sizes to its content, and devices and actions split the rest 3 to
            // 4.5. For example, 750 remaining units give 300 and 450.
            MainContainer.RowDefinitions = RowsFromString("Auto, 3*, 4.5*");

            Grid.SetRow(SelectionContainer, 0);
            Grid.SetColumn(SelectionContainer, 0);

            Grid.SetRow(DevicesContainer, 1);
            Grid.SetColumn(DevicesContainer, 0);

            Grid.SetRow(ActionControlContainer, 2);
            Grid.SetColumn(ActionControlContainer, 0);
            Grid.SetRowSpan(ActionControlContainer, 1);


            Grid.SetRow(LoadingContainer, 0);
            Grid.SetColumn(LoadingContainer, 0);
            Grid.SetColumnSpan(LoadingContainer, 1);
            Grid.SetRowSpan(LoadingContainer, 3);

            Grid.SetRow(EmptyDevicesContainer, 0);
            Grid.SetColumn(EmptyDevicesContainer, 0);
            Grid.SetColumnSpan(EmptyDevicesContainer, 1);
            Grid.SetRowSpan(EmptyDevicesContainer, 3);


            SelectionContainer.Margin = new Thickness(16, 8, 16, 6);
            DevicesContainer.Margin = new Thickness(8, 0, 8, 0);
            ActionControlContainer.Margin = new Thickness(0);

            ActionControlContainer.CornerRadius = new CornerRadius(24);
            TitleLabel.Margin = new Thickness(0, 8, 0, 0);

            FirstLineContainer.Padding = new Thickness(16, 16, 16, 24);
            FirstLineContainer.Orientation = StackOrientation.Horizontal;
            FirstLineContainer.Spacing = 16;

            SecondLineContainer.RowSpacing = 8;

            ScenarioAndPadsContainer.ColumnSpacing = 28;

            // The selected-AED label spans columns 0 to 2 and is centred; the several-AED portrait
            // branch moves it back to column 2 alone. A branch that does not set a property leaves
            // whatever an earlier pass or the XAML gave it.
            Grid.SetColumnSpan(SelectedAedLabel, 3);
            Grid.SetColumn(SelectedAedLabel, 0);
            SelectedAedLabel.Margin = new Thickness(0);
            SelectedAedLabel.HorizontalOptions = LayoutOptions.Center;

            // -1 clears the width request, so these containers size to their content.
            ScenarioContainer.WidthRequest = -1;
            PadsContainer.WidthRequest = -1;

            StopScenarioButton.WidthRequest = 36;
            StopScenarioButton.HeightRequest = 36;
            StopScenarioButton.CornerRadius = 18;
            StopScenarioButton.ImageHeightRequest = 24;
            StopScenarioButton.ImageWidthRequest = 24;

            PadsButton.WidthRequest = 36;
            PadsButton.HeightRequest = 36;
            PadsButton.CornerRadius = 18;
            PadsButton.ImageHeightRequest = 24;
            PadsButton.ImageWidthRequest = 24;

            DevicesCollectionLayout.Children.ForEach(i =>
            {
                (i as AedControlItemCell).Margin = CellMargin;
                FlexLayout.SetBasis(i as AedControlItemCell, new FlexBasis(cellFlexBasis, true));
            });
        }

        /// <summary>
        /// Portrait tablet grid: one star column, then an Auto row and two equal star rows, so
        /// devices and actions share the remaining height evenly. Placement is the same in both
        /// IsOnlyAed cases; only sizes and spacing differ further down.
        /// </summary>
        private void InitializeTabletPortrait()
        {
            MainContainer.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                }
            };

            MainContainer.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto),
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star),
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star),
                }
            };

            Grid.SetRow(SelectionContainer, 0);
            Grid.SetColumn(SelectionContainer, 0);

            Grid.SetRow(DevicesContainer, 1);
            Grid.SetColumn(DevicesContainer, 0);

            Grid.SetRow(ActionControlContainer, 2);
            Grid.SetColumn(ActionControlContainer, 0);
            Grid.SetRowSpan(ActionControlContainer, 1);

            Grid.SetRow(LoadingContainer, 0);
            Grid.SetColumn(LoadingContainer, 0);
            Grid.SetColumnSpan(LoadingContainer, 1);
            Grid.SetRowSpan(LoadingContainer, 3);

            Grid.SetRow(EmptyDevicesContainer, 0);
            Grid.SetColumn(EmptyDevicesContainer, 0);
            Grid.SetColumnSpan(EmptyDevicesContainer, 1);
            Grid.SetRowSpan(EmptyDevicesContainer, 3);



            // Single AED in portrait: wide margins, three cells per line and large 48-unit round
            // buttons.
            if (ViewModel.IsOnlyAed == true)
            {
                cellFlexBasis = 0.33f;

                SoundImage.HeightRequest = 32;
                SoundImage.WidthRequest = 32;

                SelectionContainer.Margin = new Thickness(42, 57, 42, 24);

                DevicesContainer.Margin = new Thickness(42, 0, 42, 0);

                ActionControlContainer.Margin = new Thickness(42, 0, 42, 0);
                ActionControlContainer.CornerRadius = new CornerRadius(24, 24, 0, 0);

                TitleLabel.Margin = new Thickness(0, 24, 0, 0);

                FirstLineContainer.Padding = new Thickness(80, 40, 80, 60);
                FirstLineContainer.Orientation = StackOrientation.Horizontal;

                SecondLineContainer.Padding = new Thickness(24, 0, 24, 0);
                SecondLineContainer.RowSpacing = 28;

                ScenarioAndPadsContainer.ColumnSpacing = 40;

                ScenarioContainer.WidthRequest = -1;
                PadsContainer.WidthRequest = -1;

                StopScenarioButton.WidthRequest = 48;
                StopScenarioButton.HeightRequest = 48;
                // 48 * 0.5 gives 24, half the button size, which makes the button a circle.
                StopScenarioButton.CornerRadius = 48 * 0.5f;
                StopScenarioButton.ImageHeightRequest = 32;
                StopScenarioButton.ImageWidthRequest = 32;

                PadsButton.WidthRequest = 48;
                PadsButton.HeightRequest = 48;
                PadsButton.CornerRadius = 48 * 0.5f;
                PadsButton.ImageHeightRequest = 32;
                PadsButton.ImageWidthRequest = 32;
            }
            else
            {
                // Several AEDs in portrait: two cells per line, compact margins and 36-unit
                // buttons.
                cellFlexBasis = 0.5f;

                SoundImage.HeightRequest = 24;
                SoundImage.WidthRequest = 24;

                SelectionContainer.Margin = new Thickness(16, 8, 16, 6);

                DevicesContainer.Margin = new Thickness(8, 0, 8, 0);

                ActionControlContainer.Margin = new Thickness(0, 0, 0, 0);
                ActionControlContainer.CornerRadius = new CornerRadius(24);

                TitleLabel.Margin = new Thickness(0, 8, 0, 0);

                FirstLineContainer.Padding = new Thickness(24, 30, 24, 24);
                FirstLineContainer.Orientation = StackOrientation.Vertical;
                FirstLineContainer.Spacing = 24;

                SecondLineContainer.RowSpacing = 8;

                ScenarioAndPadsContainer.ColumnSpacing = 22;

                {
                    // Puts the label back into column 2 alone and left-aligns it. This undoes the
                    // centred three-column placement that the several-AED landscape branch
                    // applies.
                    Grid.SetColumn(SelectedAedLabel, 2);
                    Grid.SetColumnSpan(SelectedAedLabel, 1);

                    SelectedAedLabel.Margin = new Thickness(8, 0, 0, 0);
                    SelectedAedLabel.HorizontalOptions = LayoutOptions.Start;
                }

                StopScenarioButton.WidthRequest = 36;
                StopScenarioButton.HeightRequest = 36;
                StopScenarioButton.CornerRadius = 18;
                StopScenarioButton.ImageHeightRequest = 24;
                StopScenarioButton.ImageWidthRequest = 24;

                PadsButton.WidthRequest = 36;
                PadsButton.HeightRequest = 36;
                PadsButton.CornerRadius = 18;
                PadsButton.ImageHeightRequest = 24;
                PadsButton.ImageWidthRequest = 24;
            }

            // Applies the basis chosen above to the cells already in the layout; cells added later
            // get it through the child-added handler.
            DevicesCollectionLayout.Children.ForEach(i =>
            {
                (i as AedControlItemCell).Margin = CellMargin;
                FlexLayout.SetBasis(i as AedControlItemCell, new FlexBasis(cellFlexBasis, true));
            });
        }

        /// <summary>
        /// Handles cells added after a layout pass, giving them the current cellFlexBasis and
        /// CellMargin so they match the existing cells.
        /// </summary>
        private void OnDevicesCollectionLayoutChildAdded(object sender, ElementEventArgs e)
        {
            var newChild = e.Element as AedControlItemCell;
            FlexLayout.SetBasis(newChild, new FlexBasis(cellFlexBasis, true));
            newChild.Margin = CellMargin;
        }

        /// <summary>
        /// Parses a comma-separated definition string with the Xamarin.Forms type converter. For
        /// example, "56, *, 290" becomes a 56-unit absolute row, one star row and a 290-unit
        /// absolute row. A new collection is built on each call.
        /// </summary>
        private static RowDefinitionCollection RowsFromString(string rows) => (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString(rows);

        /// <summary>
        /// Column version of the same parser: "1*, 1*" gives two equal star columns, and "3*, 2*"
        /// gives a 3:2 split.
        /// </summary>
        private static ColumnDefinitionCollection ColumnsFromString(string columns) => (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString(columns);
    }
}
