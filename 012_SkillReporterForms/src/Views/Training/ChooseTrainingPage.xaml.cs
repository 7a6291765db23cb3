/*
 * Sets the height of the TrainingModes container from the size of its first child once the page is
 * laid out, and only on tablets and desktops. Tablets get a two-column layout, sized once after
 * the first child has been measured. Desktops are re-measured on every size allocation and pick
 * one row or two depending on the page width. Phones get no height change.
 */
using System.Linq;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Presentation.ViewModels.Training;

namespace SkillReporter.Forms.Views.Training
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, NoHistory = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseTrainingPage : BaseContentPage<ChooseTrainingViewModel>
    {
        private const int PagePaddings = 60;
        private const int TrainingModesPadding = 20;

        /// <summary>
        /// Makes the tablet height be set only once, from the first layout where the child has been
        /// measured; desktop sizing ignores this flag.
        /// </summary>
        private bool isSizeInitialized = false;
        /// <summary>
        /// Fallback item size used on desktop while the first child has not yet been measured, that
        /// is, while its Width or Height is not positive.
        /// </summary>
        private int oneItemWidth = 246;
        private int oneItemHeight = 222;

        public ChooseTrainingPage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            Initialize(width);
        }

        private void Initialize(double width)
        {
            View firstChild = TrainingModes.Children.FirstOrDefault();
            // A child's Height is known only after a layout pass, so on tablets each allocation
            // retries until the first child reports Height > 0.
            if (!isSizeInitialized && firstChild != null && firstChild.Height > 0 && Device.Idiom == TargetIdiom.Tablet)
            {
                isSizeInitialized = true;
                int visibleItemsCount = TrainingModes.Children.Count();
                // Rounds an odd count up so that a half-filled last row still counts: 5 items
                // become 6, giving 3 rows.
                if (visibleItemsCount % 2 != 0)
                {
                    visibleItemsCount += 1;
                }
                var rowCount = visibleItemsCount / 2;
                TrainingModes.HeightRequest = rowCount * firstChild.Height + (rowCount * (firstChild.Margin.Bottom + firstChild.Margin.Top));
            }
            else if (firstChild != null && Device.Idiom == TargetIdiom.Desktop)
            {
                var visibleItemsCount = TrainingModes.Children.Count();
                var itemHeight = firstChild.Height > 0 ? firstChild.Height : oneItemHeight;
                var itemWidth = firstChild.Width > 0 ? firstChild.Width : oneItemWidth;
                // Width needed to fit every item in one row: 4 items of 246 with margins of 10 on
                // each side give 984 + 20 + 60 = 1064.
                var dataRequestWidth = visibleItemsCount * itemWidth + firstChild.Margin.Left + firstChild.Margin.Right + PagePaddings;

                if (width > dataRequestWidth)
                {
                    TrainingModes.HeightRequest = itemHeight + firstChild.Margin.Top + firstChild.Margin.Bottom + TrainingModesPadding;
                }
                else
                {
                    // Narrower pages wrap the items into two rows, but the vertical margins are
                    // still added only once.
                    TrainingModes.HeightRequest = itemHeight * 2 + firstChild.Margin.Top + firstChild.Margin.Bottom + TrainingModesPadding;
                }
            }
        }
    }
}
