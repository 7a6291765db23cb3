/*
 * Lays out a welcome page's learner and instructor frames and its agreements label each time the
 * page is resized. Phones only match the label's width to the learner frame. Tablets place the
 * frames side by side in landscape or stacked in portrait, and size and align the label to suit.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Views.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.SignIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxNavigationPagePresentation(WrapInNavigationPage = true, NoHistory = true)]
    public partial class WelcomePage : BaseContentPage<WelcomeViewModel>
    {
        private const int ContainerPadding = 20;

        public WelcomePage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call runs first, so the frame widths and heights read below are the current
            // measured values.
            base.OnSizeAllocated(width, height);

            if (DeviceInfo.Idiom != DeviceIdiom.Tablet)
            {
                AgreementsLabel.WidthRequest = LearnerFrame.Width;

                return;
            }

            SetFramePosition();
        }

        private void SetFramePosition()
        {
            if (CurrentPageHelper.Orientation == DeviceOrientation.Landscape)
            {
                FrameContainer.Orientation = StackOrientation.Horizontal;
                // The learner frame fits inside the instructor frame's padded height. For example,
                // a height of 300 with padding 10 and 10 gives 300 - 20 - 20 = 260.
                LearnerFrame.HeightRequest = InstructorFrame.Height
                                             - (InstructorFrame.Padding.Top + InstructorFrame.Padding.Bottom)
                                             - ContainerPadding;
                AgreementsLabel.HorizontalOptions = LayoutOptions.Center;
                AgreementsLabel.HorizontalTextAlignment = TextAlignment.Center;
                AgreementsLabel.WidthRequest = FrameContainer.Width;
            }
            else
            {
                FrameContainer.Orientation = StackOrientation.Vertical;
                // Setting -1 clears the earlier landscape height request, so the frame sizes to
                // its content again.
                LearnerFrame.HeightRequest = -1;
                AgreementsLabel.HorizontalOptions = LayoutOptions.Start;
                AgreementsLabel.HorizontalTextAlignment = TextAlignment.Start;
                AgreementsLabel.WidthRequest = LearnerFrame.Width;
            }
        }
    }
}
