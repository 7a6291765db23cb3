/*
 * Rearranges the What's New page's layout each time Xamarin.Forms allocates it a size, choosing by
 * device idiom and by the orientation that CurrentPageHelper reports. On tablets, the main stack
 * and the frame switch between a side-by-side landscape arrangement and a stacked portrait one.
 * Phones in landscape only get a fixed text width, and other cases keep the XAML layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Views.Base;
using DeviceOrientation = Xamarin.Forms.Internals.DeviceOrientation;

namespace SkillReporter.Forms.Views
{
    /// <summary>
    /// Page to display the whats new.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxNavigationPagePresentation(WrapInNavigationPage = false)]
    public partial class WhatsNewPage : BaseContentPage<WhatsNewViewModel>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public WhatsNewPage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Size allocation also happens on rotation, so the layout is chosen again whenever the
            // orientation changes.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                SetGridPosition();
            }
            else if (DeviceInfo.Idiom == DeviceIdiom.Phone && CurrentPageHelper.Orientation == DeviceOrientation.Landscape)
            {
                WhatsNewTextGrid.WidthRequest = 300;
            }
        }

        private void SetGridPosition()
        {
            if (CurrentPageHelper.Orientation == DeviceOrientation.Landscape)
            {
                // The resource lookup below throws if the application has no "Light2Gray" entry.
                MainContainer.Orientation = StackOrientation.Horizontal;
                MainContainer.Margin = new Thickness(0);
                FrameContainer.Padding = new Thickness(32, 40);
                FrameContainer.Margin = new Thickness(0, 104, 0, 0);
                FrameContainer.WidthRequest = 780;
                FrameContainer.BorderColor = (Color)Application.Current.Resources["Light2Gray"];
            }
            else
            {
                MainContainer.Orientation = StackOrientation.Vertical;
                MainContainer.Margin = new Thickness(0, 120, 0, 0);
                FrameContainer.Margin = new Thickness(0);
                FrameContainer.WidthRequest = 310;
                // A value of -1 clears any explicit height request, so the grid sizes itself to
                // its content again.
                WhatsNewTextGrid.HeightRequest = -1;

                FrameContainer.BorderColor = Color.White;
            }
        }
    }
}
