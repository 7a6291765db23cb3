/*
 * Finds the page the user is looking at and reports the main page's orientation. The search starts
 * from the topmost modal page, or from the main page when no modal is open. It then steps through
 * navigation, flyout, tabbed and carousel containers until it reaches a page that is not a
 * container. Only an MvxContentPage is returned.
 */
using System.Linq;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SkillReporter.Forms.Infrastructure.Helpers
{
    public static class CurrentPageHelper
    {
        /// <summary>
        /// Compares the main page's current width and height, so a square page counts as Portrait.
        /// </summary>
        public static DeviceOrientation Orientation => Application.Current.MainPage.Width > Application.Current.MainPage.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        
        /// <summary>
        /// Uses the top (last pushed) modal page if any exist, otherwise the main page, then descends into
        /// containers. Returns null if the page found is not an MvxContentPage.
        /// </summary>
        public static MvxContentPage GetCurrentPage()
        {
            var navigationStack = Application.Current.NavigationProxy.ModalStack;
            
            Page lastPage;

            // The modal stack's last entry is the most recently pushed modal, which covers every
            // page below it.
            if (navigationStack.Any())
            {
                lastPage = GetNextPage(navigationStack.LastOrDefault());
            }
            else
            {
                lastPage = GetNextPage(Application.Current.MainPage);
            }
            
            return lastPage as MvxContentPage;
        }

        /// <summary>
        /// Recursive, so nested containers such as a tabbed page inside a navigation page resolve
        /// to the innermost current page. A null child is returned as null.
        /// </summary>
        static Page GetNextPage(Page page)
        {
            if (page is NavigationPage navigation)
            {
                return GetNextPage(navigation.CurrentPage);
            }

            if (page is FlyoutPage flyoutPage)
            {
                return GetNextPage(flyoutPage.Detail);
            }

            if (page is TabbedPage tabbedPage)
            {
                return GetNextPage(tabbedPage.CurrentPage);
            }

            if (page is CarouselPage carouselPage)
            {
                return GetNextPage(carouselPage.CurrentPage);
            }

            return page;
        }
    }
}
