/*
 * Lays out the beta info page according to device orientation: each time the page is given a size,
 * it arranges the main stack side by side in landscape and stacked in portrait.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxNavigationPagePresentation(WrapInNavigationPage = false)]
    public partial class BetaInfoPage : BaseContentPage<BetaInfoViewModel>
    {
        public BetaInfoPage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs after the base allocation on every resize, so a rotation re-applies the layout.
            SetImagePosition();
        }

        private void SetImagePosition()
        {
            if (CurrentPageHelper.Orientation == DeviceOrientation.Landscape)
            {
                MainContainer.Orientation = StackOrientation.Horizontal;
            }
            else
            {
                MainContainer.Orientation = StackOrientation.Vertical;
                // A value of -1 clears any explicit height request, so the description sizes
                // itself again. The landscape branch leaves the height request unchanged.
                BetaDescriptionContainer.HeightRequest = -1;
            }
        }
    }
}
