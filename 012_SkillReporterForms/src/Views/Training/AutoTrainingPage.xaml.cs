/*
 * Lays out the automatic training screen: a flex container holding one session cell per view model
 * item, a carousel-style view of matching timeline cells, and a row of manikin tabs. Layout is
 * recalculated when the page size changes, when the view model's TrainingView changes, or when the
 * items container resizes. Each pass sets safe-area padding, the placeholder image, and flex wrap,
 * basis, heights and scrolling from the device idiom, the orientation and the cell count. Event
 * handlers are attached in OnAppearing and removed in OnDisappearing. When the carousel selection
 * changes, the timeline cell at the current position is paired with the session cell at the same
 * index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Forms.Views.Base.Cells;
using SkillReporter.Forms.Views.Training.Cell;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Core.Presentation.ViewModels.Base;

namespace SkillReporter.Forms.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class AutoTrainingPage : MvxNestableContentPage<AutoTrainingViewModel>
    {
        /// <summary>
        /// Set once the timeline tab columns exist; after that SetTimelineTabsLayout returns at
        /// once, so tabs added later get no new column definitions.
        /// </summary>
        private bool isTimeLineInitialized = false;

        public AutoTrainingPage()
        {
            // Must run before the template setup below, because ItemsContainer and
            // TimelineTabsContainer are created by the XAML loading.
            InitializeComponent();
            // The session cards and the manikin tabs are built from the view model's items.
            BindableLayout.SetItemTemplate(ItemsContainer, new DataTemplate(LoadDataTemplate));
            BindableLayout.SetItemTemplate(TimelineTabsContainer, new DataTemplate(LoadManikinTabTemplate));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // With no items, MultiViewContent keeps whatever source it had before, and no timeline
            // cells are built.
            if (ViewModel.ItemSource == null || !ViewModel.ItemSource.Any())
            {
                return;
            }

            // Timeline cells are created in the same order as ItemSource, because
            // OnSelectTimeLineItem pairs each one by index with a child of ItemsContainer.
            var multiContents = new List<AutoTimelineItemCell>();
            foreach (var model in ViewModel.ItemSource)
            {
                // Each model is wrapped in an MvxBindingContext, so the cell's bindings resolve
                // against that single item rather than the page.
                multiContents.Add(new AutoTimelineItemCell { BindingContext = new MvxBindingContext(model) });
            }
            MultiViewContent.ItemSource = multiContents;
        }

        protected override void OnAppearing()
        {
            // Subscribing here and unsubscribing in OnDisappearing keeps handlers from piling up
            // when the page appears more than once.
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

        /// <summary>
        /// Width and Height are not positive until the page has been laid out, so nothing runs on
        /// early size events.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            if (Width > 0 && Height > 0)
            {
                SetSafeArea();
                // Safe area, visibility and flex settings all depend on the orientation current at
                // this size change.
                SetVisibility();
                SetFlexLayoutParameters();
            }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            if (ViewModel != null)
            {
                // The AED control is identified to the view model by the StyleId of the
                // AedControlContent element.
                ViewModel.InitializeAedControl(AedControlContent.StyleId);
            }
        }

        /// <summary>
        /// Only selection-index changes matter. ViewModel.CurrentPosition must lie inside the item
        /// count, or First throws. The timeline cell found there is matched to the ItemsContainer
        /// child at the same index, and that child's ventilation stack is passed to it.
        /// </summary>
        private void OnSelectTimeLineItem(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MultiViewContent.SelectedIndex))
            {
                var itemSource = MultiViewContent.ItemSource as IEnumerable<AutoTimelineItemCell>;
                var cell = MultiViewContent.ItemSource.Skip(ViewModel.CurrentPosition).First() as AutoTimelineItemCell;
                var index = itemSource.IndexOf(cell);
                var itemCell = ItemsContainer.Children[index] as BaseTrainingSessionItemCell;
                // The returned task is started and not awaited, so the handler returns before the
                // sensor controls finish updating.
                cell.UpdateSensorControls(itemCell.GetVentilationStack()).Forget();
                // Raising every property change on the selected result item makes all of its
                // bindings refresh for the newly shown cell.
                ViewModel.SelectedRealTimeResultItem.RaiseAllPropertiesChanged();
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.TrainingView))
            {
                // The layout pass is posted to the main thread, so it runs there even when the
                // change notification arrives on another thread.
                MainThread.BeginInvokeOnMainThread(SetFlexLayoutParameters);
            }
        }

        private void OnItemsContainerSizeChanged(object sender, EventArgs e)
        {
            // Posting the work lets the size change that raised this event finish before the cell
            // heights are recalculated from the new size.
            MainThread.BeginInvokeOnMainThread(SetFlexLayoutParameters);
        }

        private void SetSafeArea()
        {
            // Safe-area insets are only read on iOS; other platforms keep the padding set in XAML.
            if (DeviceInfo.Platform != DevicePlatform.iOS)
            {
                return;
            }

            var safeAreaInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());
            var isLandscape = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
            // Only the horizontal padding changes; top and bottom are kept. In landscape the left
            // inset is used on both sides. For example, insets of left 44 and right 0 give 44 on
            // each side.
            ItemsContainer.Padding = new Thickness(safeAreaInsets.Left, ItemsContainer.Padding.Top, isLandscape ? safeAreaInsets.Left : safeAreaInsets.Right, ItemsContainer.Padding.Bottom);
            TimelineContainer.Padding = new Thickness(safeAreaInsets.Left, TimelineContainer.Padding.Top, isLandscape ? safeAreaInsets.Left : safeAreaInsets.Right, TimelineContainer.Padding.Bottom);
        }

        private void SetVisibility()
        {
            if (DeviceInfo.Idiom != DeviceIdiom.Phone)
            {
                return;
            }
            // On phones the placeholder image is shown only in portrait; on other idioms its
            // visibility is left unchanged.
            EmptyDeviceImage.IsVisible = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
        }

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

            // Runs after every layout pass, but only its first call with session cells present
            // does any work.
            SetTimelineTabsLayout();
        }

        private void SetFlexLayoutParametersForPhone()
        {
            // A width request of -1 clears any fixed width set by an earlier landscape pass with
            // three or more cells.
            ItemsContainer.WidthRequest = -1;
            var isPortrait = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
            if (isPortrait)
            {
                // Portrait
                if (ItemsContainer.Children.Count == 1)
                {
                    ItemsContainer.Wrap = FlexWrap.NoWrap;

                    var item = ItemsContainer.Children.FirstOrDefault();
                    // A single portrait cell takes the full container height, and a basis of 1
                    // (100%) gives it the full width.
                    item.HeightRequest = ItemsContainer.Height;

                    ItemsContainer.Margin = new Thickness(10, 0, 10, 10);
                    TimelineContainer.Margin = new Thickness(10, 5, 10, 5);
                    FlexLayout.SetBasis(item, new FlexBasis(1, true));
                }
                else if (ItemsContainer.Children.Count == 2)
                {
                    ItemsContainer.Wrap = FlexWrap.NoWrap;

                    ItemsContainer.Margin = new Thickness(6, 0, 6, 0);
                    TimelineContainer.Margin = new Thickness(6, 16, 6, 0);

                    ItemsContainer.Children.ForEach(i =>
                    {
                        (i as BaseTrainingSessionItemCell).Padding = new Thickness(4, 0, 4, 0);
                        // Both cells get the container height minus its vertical padding, and a
                        // basis of 0.5 makes each half the width, side by side.
                        i.HeightRequest = ItemsContainer.Height - (ItemsContainer.Padding.Top + ItemsContainer.Padding.Bottom);
                        FlexLayout.SetBasis(i, new FlexBasis(0.5f, true));
                    });
                }
                else
                {
                    // Three or more portrait cells wrap two per row, with rows aligned to the
                    // container's end. Each cell is a third of the inner height. For example, 600
                    // units of inner height gives 200 per cell, which is three rows before the
                    // wrapped content overflows.
                    ItemsContainer.Wrap = FlexWrap.Wrap;
                    ItemsContainer.AlignContent = FlexAlignContent.End;

                    ItemsContainer.Margin = new Thickness(6, 0, 6, 0);
                    TimelineContainer.Margin = new Thickness(6, 16, 6, 0);

                    ItemsContainer.Children.ForEach(i =>
                    {
                        var cell = i as BaseTrainingSessionItemCell;
                        var bottomOffset = ItemsContainer.Children.Count <= 2 ? 0 : 8;
                        cell.Padding = new Thickness(4, 0, 4, bottomOffset);
                        var totalHeight = ItemsContainer.Height - (ItemsContainer.Padding.Top + ItemsContainer.Padding.Bottom);
                        i.HeightRequest = totalHeight / 3;
                        FlexLayout.SetBasis(i, new FlexBasis(0.5f, true));
                    });
                }
            }
            else
            {
                // Landscape
                ItemsContainer.Wrap = FlexWrap.NoWrap;
                ItemsContainer.Margin = new Thickness(6, 0, 6, 0);
                TimelineContainer.Margin = new Thickness(6, 0, 6, 0);
                // The basis is a fraction of the container's width, set in the switch below from
                // the cell count.
                var basis = 0f;

                switch (ItemsContainer.Children.Count)
                {
                    case 1:
                        basis = 1f;
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                        break;
                    case 2:
                        basis = 0.5f;
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                        break;
                    default:
                        // A basis of 0.167 is about one sixth of the width. The container is
                        // widened to 108 units per cell, so 5 cells give a width of 540.
                        basis = 0.167f;
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                        ItemsContainer.WidthRequest = 108 * ItemsContainer.Children.Count;
                        break;
                }

                ItemsContainer.Children.ForEach(i =>
                {
                    var cell = i as BaseTrainingSessionItemCell;
                    cell.Padding = new Thickness(8, 0, 8, 0);
                    // In landscape every cell gets the full inner height of the container, because
                    // there is a single row with no wrapping.
                    i.HeightRequest = ItemsContainer.Height - (ItemsContainer.Padding.Top + ItemsContainer.Padding.Bottom);
                    FlexLayout.SetBasis(i, new FlexBasis(basis, true));
                });
            }
        }

        private void SetFlexLayoutParametersForOther()
        {
            // TrainingView values other than Column and Grid leave the current flex settings
            // unchanged.
            switch (ViewModel.TrainingView)
            {
                case TrainingView.Column:
                    {
                        ItemsContainer.Wrap = FlexWrap.NoWrap;
                        ItemsContainer.Children.ForEach(i =>
                        {
                            var cell = i as BaseTrainingSessionItemCell;
                            cell.Padding = new Thickness(10, 0, 10, 0);
                            i.HeightRequest = ItemsContainer.Height - (ItemsContainer.Padding.Top + ItemsContainer.Padding.Bottom);
                            FlexLayout.SetBasis(i, new FlexBasis(1, true));
                        });

                        // More than four columns in portrait scroll horizontally, 175 units each,
                        // so 6 cells make a width of 1050. In landscape the width request is
                        // cleared and the cells share the width.
                        if (ItemsContainer.Children.Count > 4)
                        {
                            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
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
                    }
                case TrainingView.Grid:
                    {
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                        // Grid view puts three cells per row (basis 0.33), each half the inner
                        // height, so two rows fill the space. The bottom gap of 8 is added only
                        // when there are more than three cells, so a second row exists.
                        ItemsContainer.Wrap = FlexWrap.Wrap;
                        ItemsContainer.Children.ForEach(i =>
                        {
                            var cell = i as BaseTrainingSessionItemCell;
                            var bottomOffset = ItemsContainer.Children.Count <= 3 ? 0 : 8;
                            cell.Padding = new Thickness(10, 0, 10, bottomOffset);
                            var totalHeight = ItemsContainer.Height - (ItemsContainer.Padding.Top + ItemsContainer.Padding.Bottom);
                            i.HeightRequest = totalHeight / 2;
                            FlexLayout.SetBasis(i, new FlexBasis(0.33f, true));
                        });
                        break;
                    }
            }
        }

        private void SetTimelineTabsLayout()
        {
            // Waits until session cells exist, so the tab columns are built once the items have
            // been generated.
            if (isTimeLineInitialized || ItemsContainer.Children.Count() == 0)
            {
                return;
            }

            isTimeLineInitialized = true;
            int index = 0;
            TimelineTabsContainer.Children.ForEach(i =>
            {
                // Each tab gets an equal star-width column and a column index in child order, so
                // the tabs share the row evenly.
                TimelineTabsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(i, index);
                index++;
            });
        }

        /// <summary>
        /// Builds one session cell per template use; each cell binds to the page's view model
        /// through source: this (the page), since the cell's own binding context is its session item.
        /// </summary>
        private object LoadDataTemplate()
        {
            var cell = new AutoTrainingSessionItemCell();

            // The path starts at the page's ViewModel property, so this binding follows a view
            // model set after the cell is created.
            cell.SetBinding(BaseTrainingSessionItemCell.IsPreviewSessionProperty,
                new Binding("ViewModel.IsPreviewSession", source: this));

            // The converter is given TrainingView.Grid as its parameter, so the value compares the
            // current view with Grid.
            var trainingViewBinding = new Binding("ViewModel.TrainingView",
                converter: (IValueConverter)FindTemplateResource("EnumEqualsConverter"),
                converterParameter: TrainingView.Grid,
                source: this);

            // A MultiBinding with one child turns true exactly when TrainingView equals Grid; more
            // conditions can be added as further child bindings.
            var horizontalSensorViewBinding = new MultiBinding
            {
                Converter = (IMultiValueConverter)FindTemplateResource("AnyTrueMultiConverter")
            };
            horizontalSensorViewBinding.Bindings.Add(trainingViewBinding);

            cell.SetBinding(BaseTrainingSessionItemCell.IsHorizontalSensorViewProperty, horizontalSensorViewBinding);

            return cell;
        }

        /// <summary>
        /// Page resources take priority over application resources. If the key is in neither, the
        /// ResourceDictionary indexer throws KeyNotFoundException, and Application.Current must be
        /// set when this fallback runs.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Xamarin.Forms.Application.Current.Resources[key];
        }

        private object LoadManikinTabTemplate()
        {
            var manikinTabView = new ManikinTabView();
            // Bindings without a source resolve against the tab's own item from the bindable
            // layout.
            manikinTabView.SetBinding(ManikinTabView.IsSelectedProperty, new Binding("IsSelected"));
            manikinTabView.SetBinding(ManikinTabView.TitleProperty, new Binding("DeviceName"));
            manikinTabView.SetBinding(ManikinTabView.IsLowBatteryProperty, new Binding("IsLowBattery"));
            manikinTabView.SetBinding(ManikinTabView.IsSingleItemProperty, new Binding("IsManikinSingle"));
            manikinTabView.SetBinding(ManikinTabView.TabClickCommandProperty, new Binding("RenameMinikinCommand"));

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The command comes from the page's view model, while the parameter binding "." passes
            // the tab's whole item, which tells the command which result item to select.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.SelectRealTimeResultItemCommand", source: this));
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            manikinTabView.GestureRecognizers.Add(tapGestureRecognizer);

            return manikinTabView;
        }
    }
}
