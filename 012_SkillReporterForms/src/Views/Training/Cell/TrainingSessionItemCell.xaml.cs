/*
 * A training-session list cell that gives the base cell its ventilation stack view and, on phones,
 * switches its tab header to a compact style once the bound item has three or more connected
 * items. The compact style is applied from the size-change handler, and only after the cell has a
 * positive width and height.
 */
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Forms.Views.Base.Cells;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Training.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingSessionItemCell : BaseTrainingSessionItemCell
    {
        public TrainingSessionItemCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the stack held by the SensorControls child, which exists once the constructor's
        /// InitializeComponent has run.
        /// </summary>
        public override Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View.VentilationStackView GetVentilationStack()
        {
            return SensorControls.VentilationStack;
        }


        void OnSizeChanged(object sender, System.EventArgs e)
        {
            // A zero size means layout has not happened yet, and tablets keep the default header
            // sizing.
            if (Width > 0 && Height > 0 && DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                if (DataContext is BaseTrainingSessionItemViewModel viewModel)
                {
                    SetControlsForPhone(viewModel);
                }
            }
        }

        private void SetControlsForPhone(BaseTrainingSessionItemViewModel viewModel)
        {
            // With 0 to 2 connected items the header keeps its defaults: a count of 2 returns
            // here, while a count of 3 applies the compact values.
            if (viewModel.CountConnectedItems < 3)
            {
                return;
            }

            // Nothing in this class reverts these settings, so the header stays compact even if
            // the count later drops below 3.
            TabBorderView.TitleStyle = (Style)Application.Current.Resources["BoldCaptionFontStyle"];
            TabBorderView.ActionTabHeightRequest = 22;
            TabBorderView.HeightRequestImage = 22;
            TabBorderView.WidthRequestImage = 22;
        }
    }
}
