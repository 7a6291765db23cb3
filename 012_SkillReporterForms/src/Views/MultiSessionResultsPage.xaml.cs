/*
 * Lays out a results page whose score cells sit in a FlexLayout, ItemsContainer, inside
 * ScrollContainer, sizing them by device idiom, display orientation and cell count.
 * OnSizeAllocated acts only when the orientation differs from the last one recorded: it applies
 * iOS safe-area padding and then recomputes the flex parameters. A size change of the items
 * container also recomputes the flex parameters, through the main thread. Phones have three
 * layouts: two cells in portrait, other counts in portrait, and landscape. Other idioms use one
 * row, which scrolls horizontally in portrait when there are more than four cells.
 */
using System;
using System.Linq;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Views.Base;
using MvvmCross.Presenters.Attributes;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Forms.Views.Shared;
using static Xamarin.Forms.Internals.EnumerableExtensions;
using PlatformConfiguration = Xamarin.Forms.PlatformConfiguration;

namespace SkillReporter.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class MultiSessionResultsPage : BaseContentPage<MultiSessionResultsViewModel>
    {
        #region Fields
        /// <summary>
        /// The orientation the layout was last applied for. It starts null, so the first allocation
        /// with a real size always runs the layout.
        /// </summary>
        private DisplayOrientation? oldDisplayOrientation;
        #endregion

        #region Life Cycle
        public MultiSessionResultsPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns a modal presentation on every platform except iOS, where a content-page
        /// presentation is returned instead.
        /// </summary>
        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            return DeviceInfo.Platform != DevicePlatform.iOS
              ? (MvxBasePresentationAttribute) new MvxModalPresentationAttribute()
              : new MvxContentPagePresentationAttribute();
        }
        #endregion

        #region Events
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Before the page has a size, the width or height can be zero or negative. The early
            // return leaves the orientation unrecorded, so the next real allocation still lays the
            // page out.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // Repeated allocations in the same orientation skip the layout. Changes to the
            // container's own size are handled by OnItemsContainerSizeChanged instead.
            if (oldDisplayOrientation != DeviceDisplay.MainDisplayInfo.Orientation)
            {
                oldDisplayOrientation = DeviceDisplay.MainDisplayInfo.Orientation;

                this.SetSafeArea();

                this.SetFlexLayoutParameters();
            }
        }

        private void OnItemsContainerSizeChanged(object sender, EventArgs e)
        {
            // Routes the layout through the main thread, because it sets UI properties on the
            // container and its cells.
            MainThread.BeginInvokeOnMainThread(this.SetFlexLayoutParameters);
        }
        #endregion
        
        #region Methods
        private void SetSafeArea()
        {
            if (DeviceInfo.Platform != DevicePlatform.iOS)
            {
                return;
            }

            var safeAreaInsets = PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<PlatformConfiguration.iOS>());
            // In landscape the left inset is used on both sides, and in portrait the left and
            // right insets are used. The top and bottom padding stay as they were. For example,
            // insets of Left 44 and Right 0 in landscape give 44 of padding on each side.
            var isLandscape = CurrentPageHelper.Orientation == Xamarin.Forms.Internals.DeviceOrientation.Landscape;

            ItemsContainer.Padding = new Thickness(safeAreaInsets.Left, ItemsContainer.Padding.Top,
              isLandscape ? safeAreaInsets.Left : safeAreaInsets.Right, ItemsContainer.Padding.Bottom);
        }

        private void SetFlexLayoutParameters()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                this.SetFlexLayoutParametersForPhone();
            }
            else
            {
                this.SetFlexLayoutParametersForOther();
            }
        }

        private void SetFlexLayoutParametersForPhone()
        {
            try
            {
                // Setting -1 clears any fixed width left by the landscape branch with many cells,
                // so the container sizes itself again.
                ItemsContainer.WidthRequest = -1;
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                {
                    // With two cells in portrait, they sit side by side at half width each
                    // (relative basis 0.5). Each fills the container height minus its vertical
                    // padding.
                    if (ItemsContainer.Children.Count == 2)
                    {
                        ItemsContainer.Wrap = FlexWrap.NoWrap;
                        ItemsContainer.Margin = new Thickness(6, 0, 6, 0);

                        ItemsContainer.Children.ForEach(i =>
                        {
                            (i as SessionScoreCell).Padding = new Thickness(4, 0, 4, 0);
                            (i as SessionScoreCell).HeightRequest = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                            FlexLayout.SetBasis(i, new FlexBasis(0.5f, true));
                        });
                    }
                    else
                    {
                        // For any other count, cells wrap two per row, and each is one third of
                        // the inner height. With 5 cells and an inner height of 600, each cell is
                        // 200 tall, giving rows of 2, 2 and 1.
                        ItemsContainer.Wrap = FlexWrap.Wrap;
                        ItemsContainer.AlignContent = FlexAlignContent.Start;
                        ItemsContainer.Margin = new Thickness(6, 0, 6, 0);
                        ItemsContainer.Children.ForEach(i =>
                        {
                            // Padding is added below each cell only when there are more than two
                            // cells.
                            var bottomPadding = ItemsContainer.Children.Count <= 2 ? 0 : 8;
                            (i as SessionScoreCell).Padding = new Thickness(4, 0, 4, bottomPadding);
                            double viewHeight = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                            i.HeightRequest = viewHeight/3;
                            FlexLayout.SetBasis(i, new FlexBasis(0.5f, true));
                        });
                    }
                }
                else
                {
                    ItemsContainer.Wrap = FlexWrap.NoWrap;
                    ItemsContainer.Margin = new Thickness(6, 0, 6, 0);

                    // In landscape the cells form one row. Two cells take half the width each and
                    // do not scroll.
                    float basis = 0;
                    if (ItemsContainer.Children.Count == 2)
                    {
                        basis = 0.5f;
                        ScrollContainer.Orientation = ScrollOrientation.Neither;
                    }
                    else
                    {
                        // Other counts use a basis of 0.167 and a fixed width of 108 per cell,
                        // with horizontal scrolling. For example, 8 cells give a width of 864.
                        basis = 0.167f;
                        ScrollContainer.Orientation = ScrollOrientation.Horizontal;
                        ItemsContainer.WidthRequest = 108 * ItemsContainer.Children.Count;
                    }
                    ItemsContainer.Children.ForEach(i =>
                    {
                        (i as SessionScoreCell).Padding = new Thickness(8, 0, 8, 0);
                        (i as SessionScoreCell).HeightRequest = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                        FlexLayout.SetBasis(i, new FlexBasis(basis, true));
                    });
                }
            }
            catch (Exception e)
            {
                // An exception is reported rather than rethrown, so the layout may be only partly
                // applied.
                CrashAnalyticsService.Instance.TrackError(e);
            }
        }

        private void SetFlexLayoutParametersForOther()
        {
            // Every cell gets padding of 10 on each side, the full inner height and a relative
            // basis of 1.0, and NoWrap keeps them in one row.
            ItemsContainer.Wrap = FlexWrap.NoWrap;

            ItemsContainer.Children.ForEach(i =>
            {
                (i as SessionScoreCell).Padding = new Thickness(10, 0, 10, 0);
                (i as SessionScoreCell).HeightRequest = ItemsContainer.Height - ItemsContainer.Padding.Top - ItemsContainer.Padding.Bottom;
                FlexLayout.SetBasis(i, new FlexBasis(1.0f, true));
            });

            // With more than four cells in portrait, each cell gets 175 of width and the row
            // scrolls; 6 cells give 1050. In landscape the width is reset and scrolling is off.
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
        }
        #endregion
    }
}
