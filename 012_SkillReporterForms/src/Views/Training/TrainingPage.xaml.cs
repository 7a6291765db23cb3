/*
 * Lays out a training screen that shows one card per session item, a timeline of matching cells
 * and a row of manikin tabs, and adapts them to device idiom, orientation and the chosen view
 * mode. The constructor installs item templates, and a binding-context change builds the timeline
 * cells. Appearing and disappearing attach and detach the property-change handlers. Size changes,
 * view-mode changes and card-container size changes all lead to SetFlexLayoutParameters, which
 * sets flex basis, wrapping, heights and scrolling from the card count and finishes by placing the
 * tabs in grid columns once. Timeline selection is mapped to a card by index, so cards and
 * timeline cells must stay in the same order.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Views;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Forms.Views.Training.Cell;
using SkillReporter.Forms.Views.Base.Cells;
using SkillReporter.Forms.Infrastructure.Helpers;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace SkillReporter.Forms.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class TrainingPage : MvxNestableContentPage<TrainingViewModel>
    {
        /// <summary>
        /// Set once the tab columns have been created, so later layout passes do not add duplicate
        /// column definitions.
        /// </summary>
        private bool isTimeLineInitialized;

        public TrainingPage()
        {
            InitializeComponent();
            // The session cards and the manikin tabs are built from the view model's items.
            BindableLayout.SetItemTemplate(ItemsContainer, CreateSessionItemTemplate());
            BindableLayout.SetItemTemplate(TimelineTabsContainer, BuildManikinMultiviewTab());
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // With no items the previous timeline cells are left in place rather than cleared.
            if (ViewModel.ItemSource is null || !ViewModel.ItemSource.Any())
            {
                return;
            }

            var items = new List<BaseTrainingSessionItemCell>();
            foreach (var item in ViewModel.ItemSource)
            {
                // Each timeline cell gets its own MvvmCross binding context wrapping the item, so
                // the timeline holds one cell per item, in item order.
                items.Add(new TimelineItemCell { BindingContext = new MvxBindingContext(item) });
            }

            MultiViewContent.ItemSource = items;
        }

        protected override void OnAppearing()
        {
            // Handlers are attached on every appearance and removed on every disappearance with
            // the same method groups, so they are not left subscribed while the page is hidden.
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            MultiViewContent.PropertyChanged += OnSelectTimeLineItem;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            MultiViewContent.PropertyChanged -= OnSelectTimeLineItem;

            base.OnDisappearing();
        }

        #region Utils

        /// <summary>
        /// Handler for the page's size changes.
        /// </summary>
        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            // Before the first layout pass the size is not yet positive, and the layout math below
            // would work with unmeasured heights.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            SetSafeArea();
            SetVisibility();
            SetFlexLayoutParameters();
        }

        #endregion
        #region Override base page

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            if (!(ViewModel is null))
            {
                // The view model receives the StyleId of the AED control view and not the view
                // itself.
                ViewModel.InitializeAedControl(AedControlContent.StyleId);
            }
        }

        #endregion
        #region Handling events

        /// <summary>
        /// Runs when the timeline selection changes and pushes ventilation data from the matching
        /// session card into the selected timeline cell.
        /// </summary>
        private void OnSelectTimeLineItem(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MultiViewContent.SelectedIndex))
            {
                var items = MultiViewContent.ItemSource as IEnumerable<BaseTrainingSessionItemCell>;
                // The cell is picked by ViewModel.CurrentPosition and not by SelectedIndex, and
                // First throws if that position is past the end of the timeline.
                var selectedItem = MultiViewContent.ItemSource.Skip(ViewModel.CurrentPosition).First() as TimelineItemCell;

                var index = items.IndexOf(selectedItem);
                // The same index is used in the card container, which holds only when the timeline
                // cells and the session cards come from the same items in the same order.
                var itemCell = ItemsContainer.Children[index] as BaseTrainingSessionItemCell;
                // The returned task is not awaited, and the view model refresh below runs without
                // waiting for the sensor update.
                selectedItem.UpdateSensorControls(itemCell.GetVentilationStack()).Forget();
                ViewModel.SelectedRealTimeResultItem.RaiseAllPropertiesChanged();
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.TrainingView))
            {
                // Layout is queued on the main thread because the property change may be raised
                // from another thread.
                MainThread.BeginInvokeOnMainThread(SetFlexLayoutParameters);
            }
            else if (e.PropertyName == nameof(ViewModel.SessionProgress))
            {
                // Both bars animate to the same value over 500 ms with linear easing. ProgressTo
                // works in the 0 to 1 range, so SessionProgress is expected to be a fraction.
                PhoneProgressBar.ProgressTo(ViewModel.SessionProgress, 500, Easing.Linear);
                DefaultProgressBar.ProgressTo(ViewModel.SessionProgress, 500, Easing.Linear);
            }
        }

        /// <summary>
        /// Relayout is queued and not run inline, so the new container height is used after the
        /// current size change finishes.
        /// </summary>
        private void OnItemsContainerSizeChanged(object sender, System.EventArgs e) => MainThread.BeginInvokeOnMainThread(SetFlexLayoutParameters);

        #endregion

        #region Setting layout logic

        /// <summary>
        /// On iOS, pads the card and timeline containers sideways so they stay clear of the notch
        /// and rounded corners. Top and bottom padding are kept as they were.
        /// </summary>
        private void SetSafeArea()
        {
            if (DeviceInfo.Platform != DevicePlatform.iOS)
            {
                return;
            }

            var safeArea = this.On<iOS>().SafeAreaInsets();
            var isHorisontal = CurrentPageHelper.Orientation == DeviceOrientation.Landscape;

            // In landscape both side paddings take the left inset. For example, insets of left 44
            // and right 0 give 44 on both sides.
            ItemsContainer.Padding = new Thickness(
                safeArea.Left,
                ItemsContainer.Padding.Top,
                isHorisontal ? safeArea.Left : safeArea.Right,
                ItemsContainer.Padding.Bottom);

            TimelineContainer.Padding = new Thickness(
                safeArea.Left,
                TimelineContainer.Padding.Top,
                isHorisontal ? safeArea.Left : safeArea.Right,
                TimelineContainer.Padding.Bottom);
        }

        /// <summary>
        /// Only phones change here. On a phone the empty-device image shows in portrait and hides
        /// in landscape.
        /// </summary>
        private void SetVisibility()
        {
            if (DeviceInfo.Idiom != DeviceIdiom.Phone)
            {
                return;
            }

            EmptyDeviceImage.IsVisible = CurrentPageHelper.Orientation == DeviceOrientation.Portrait;
        }

        /// <summary>
        /// Picks the card layout by device idiom, then does the one-time tab column setup.
        /// </summary>
        private void SetFlexLayoutParameters()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                SetFlexLayoutParametersForPhone();
            }
            else
            {
                SetFlexLayoutParametersForOther();
            }

            SetTimelineTabsLayout();
        }

        /// <summary>
        /// Phone layout. In portrait the cards fill the height. In landscape they sit in a single
        /// row.
        /// </summary>
        private void SetFlexLayoutParametersForPhone()
        {
            // -1 clears any fixed width from an earlier landscape pass, so the container goes back
            // to automatic sizing.
            ItemsContainer.WidthRequest = -1;
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
            {
                if (ItemsContainer.Children.Count == 1)
                {
                    ItemsContainer.Wrap = FlexWrap.NoWrap;
                    var child = ItemsContainer.Children.FirstOrDefault();
                    // A single card takes the full container height and a 100% basis.
                    child.HeightRequest = ItemsContainer.Height;

                    ItemsContainer.Margin = new Thickness(10, 0, 10, 10);
                    TimelineContainer.Margin = new Thickness(10, 5, 10, 5);
                    FlexLayout.SetBasis(child, new FlexBasis(1, true));
                }
                else if (ItemsContainer.Children.Count == 2)
                {
                    ItemsContainer.Wrap = FlexWrap.NoWrap;
                    ItemsContainer.Margin = new Thickness(6, 0, 6, 0);
                    TimelineContainer.Margin = new Thickness(6, 16, 6, 0);

                    // Two cards share the row at 50% each and each takes the full inner height.
                    // The casts assume every child is a BaseTrainingSessionItemCell.
                    ItemsContainer.Children.ForEach(i =>
                    {
                        (i as BaseTrainingSessionItemCell).Padding = new Thickness(4, 0, 4, 0);
                        (i as BaseTrainingSessionItemCell).HeightRequest = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                        FlexLayout.SetBasis(i, new FlexBasis(0.5f, true));

                    });
                }
                else
                {
                    // With three or more cards the container wraps two per row, packed from the
                    // top.
                    ItemsContainer.Wrap = FlexWrap.Wrap;
                    ItemsContainer.AlignContent = FlexAlignContent.Start;
                    ItemsContainer.Margin = new Thickness(6, 0, 6, 0);
                    TimelineContainer.Margin = new Thickness(6, 16, 6, 0);

                    ItemsContainer.Children.ForEach(i =>
                    {
                        var cell = i as BaseTrainingSessionItemCell;
                        var bottomPadding = ItemsContainer.Children.Count > 2 ? 8 : 0;
                        cell.Padding = new Thickness(4, 0, 4, bottomPadding);

                        var totalHeight = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                        // Each card gets a third of the inner height, so three rows of two fit.
                        // For example, an inner height of 600 gives 200 per card and shows six
                        // cards.
                        i.HeightRequest = totalHeight / 3;
                        FlexLayout.SetBasis(i, new FlexBasis(0.5f, true));
                    });
                }
            }
            else
            {
                ItemsContainer.Wrap = FlexWrap.NoWrap;
                ItemsContainer.Margin = new Thickness(6, 0, 6, 0);
                TimelineContainer.Margin = new Thickness(6, 0, 6, 0);

                // Landscape keeps one row. The basis splits the width between one or two cards.
                // From three cards on, each gets about a sixth of the width.
                float basis = 0;
                switch (ItemsContainer.Children.Count)
                {
                    case 1:
                        basis = 1;
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                        break;
                    case 2:
                        basis = 0.5f;
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                        break;
                    default:
                        basis = 0.167f;
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                        // A fixed 108 units per card sets the row width. For example, 8 cards give
                        // 864.
                        ItemsContainer.WidthRequest = 108 * ItemsContainer.Children.Count;
                        break;
                }

                ItemsContainer.Children.ForEach(i =>
                {
                    (i as BaseTrainingSessionItemCell).Padding = new Thickness(8, 0, 8, 0);
                    (i as BaseTrainingSessionItemCell).HeightRequest = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                    FlexLayout.SetBasis(i, new FlexBasis(basis, true));
                });
            }
        }

        /// <summary>
        /// Tablet and desktop layout, driven by the view model's TrainingView mode. Modes other
        /// than Column and Grid leave the layout unchanged.
        /// </summary>
        private void SetFlexLayoutParametersForOther()
        {
            switch (ViewModel.TrainingView)
            {
                case Core.Models.Enums.TrainingView.Column:
                    ItemsContainer.Wrap = FlexWrap.NoWrap;
                    ItemsContainer.Children.ForEach(i =>
                    {
                        (i as BaseTrainingSessionItemCell).Padding = new Thickness(10, 0, 10, 0);
                        (i as BaseTrainingSessionItemCell).HeightRequest = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                        // A 100% basis for every card without wrapping lets flex shrinking share
                        // the single row between them.
                        FlexLayout.SetBasis(i, new FlexBasis(1, true));
                    });

                    // Past four cards, portrait switches to horizontal scrolling at 175 units per
                    // card. For example, 6 cards give 1050. Landscape fits them without scrolling.
                    if (ItemsContainer.Children.Count > 4)
                    {
                        if(DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                        {
                            ScrollContainer.Orientation = ScrollOrientation.Horizontal;
                            ItemsContainer.WidthRequest = 175 * ItemsContainer.Children.Count();
                        }
                        else
                        {
                            ScrollContainer.Orientation = ScrollOrientation.Neither;
                            ItemsContainer.WidthRequest = -1;
                        }
                    }
                    else
                    {
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                    }
                    break;
                case Core.Models.Enums.TrainingView.Grid:
                    ScrollContainer.Orientation = ScrollOrientation.Neither;
                    // A 33% basis wraps three cards per row, and half the inner height per card
                    // gives two visible rows.
                    ItemsContainer.Wrap = FlexWrap.Wrap;
                    ItemsContainer.Children.ForEach(i =>
                    {
                        var cell = i as BaseTrainingSessionItemCell;
                        // More than three cards means a second row, so each card gets 8 units of
                        // bottom spacing.
                        var bottomPadding = ItemsContainer.Children.Count > 3 ? 8 : 0;
                        cell.Padding = new Thickness(10, 0, 10, bottomPadding);

                        var totalHeight = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                        i.HeightRequest = totalHeight / 2;
                        FlexLayout.SetBasis(i, new FlexBasis(0.33f, true));
                    });
                    break;
            }
        }

        /// <summary>
        /// Puts each tab in its own equal star-width grid column, in child order, so the tabs split
        /// the width evenly.
        /// </summary>
        private void SetTimelineTabsLayout()
        {
            // This runs only once, and only after cards exist. Tabs added after that are not given
            // new columns.
            if (isTimeLineInitialized || ItemsContainer.Children.Count() == 0)
            {
                return;
            }

            isTimeLineInitialized = true;
            var index = 0;
            TimelineTabsContainer.Children.ForEach(i =>
            {
                TimelineTabsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(i, index++);
            });
        }

        #endregion        

        private DataTemplate CreateSessionItemTemplate()
        {
            // The template is invoked once per card, and the converters are looked up on each
            // call.
            return new DataTemplate(() =>
            {
                var cell = new TrainingSessionItemCell();

                // The binding source is the page, so the flag follows the page view model's
                // session state and not the card's item. It is true only when the state equals
                // Preview.
                cell.SetBinding(BaseTrainingSessionItemCell.IsPreviewSessionProperty, new Binding(
                    "ViewModel.SessionState",
                    converter: FindResource<IValueConverter>("EnumEqualsConverter"),
                    converterParameter: SessionState.Preview,
                    source: this));

                // The multi-binding has a single input, so the flag is true only when TrainingView
                // is Grid.
                var horizontalSensorViewBinding = new MultiBinding
                {
                    Converter = FindResource<IMultiValueConverter>("AnyTrueMultiConverter")
                };
                horizontalSensorViewBinding.Bindings.Add(new Binding(
                    "ViewModel.TrainingView",
                    converter: FindResource<IValueConverter>("EnumEqualsConverter"),
                    converterParameter: TrainingView.Grid,
                    source: this));

                cell.SetBinding(BaseTrainingSessionItemCell.IsHorizontalSensorViewProperty, horizontalSensorViewBinding);

                return cell;
            });
        }

        /// <summary>
        /// Looks in the page resources first and then in the application resources. It returns null
        /// when the key is missing in both or the value is not a T.
        /// </summary>
        private T FindResource<T>(string key) where T : class
        {
            object value = null;
            // Comparing with true also routes a null Resources dictionary to the application
            // lookup.
            if (Resources?.TryGetValue(key, out value) != true)
            {
                Xamarin.Forms.Application.Current?.Resources?.TryGetValue(key, out value);
            }

            return value as T;
        }

        /// <summary>
        /// buildManikinMultiviewTab
        /// </summary>
        private DataTemplate BuildManikinMultiviewTab()
        {
            return new DataTemplate(() =>
            {
                var contenView = new ManikinTabView();
                FlexLayout.SetGrow(contenView, 1);

                // state
                contenView.SetBinding(ManikinTabView.IsSelectedProperty, new Binding("IsSelected"));

                // title
                contenView.SetBinding(ManikinTabView.TitleProperty, new Binding("DeviceName"));

                contenView.SetBinding(ManikinTabView.IsLowBatteryProperty, new Binding("IsLowBattery"));

                contenView.SetBinding(ManikinTabView.IsSingleItemProperty, new Binding("IsManikinSingle"));

                contenView.SetBinding(ManikinTabView.TabClickCommandProperty, new Binding("RenameMinikinCommand"));

                TapGestureRecognizer recognizer = new TapGestureRecognizer();
                // The tap command comes from the page view model, while the "." parameter passes
                // the tapped item itself, so the view model learns which tab was chosen.
                recognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.SelectRealTimeResultItemCommand", source: this));
                recognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                contenView.GestureRecognizers.Add(recognizer);

                return contenView;
            });
        }
    }
}
