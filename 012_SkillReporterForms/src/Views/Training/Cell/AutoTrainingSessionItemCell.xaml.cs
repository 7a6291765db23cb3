/*
 * A training-session list cell that, on phones, shrinks icon sizes and switches title styles on
 * its time label and tab border once its bound item reports more than two connected items. It also
 * exposes the sensor controls' ventilation stack to the base cell type.
 */
using System;
using FFImageLoading.Forms;
using Zalrevel.LifeDesign.XamarinQcpr.Components;
using SkillReporter.Core.Converters;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Training.Items;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Controls;
using SkillReporter.Forms.Views.Base.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace SkillReporter.Forms.Views.Training.Cell {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoTrainingSessionItemCell : BaseTrainingSessionItemCell {
        public AutoTrainingSessionItemCell ()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the phone layout only when both dimensions are positive and the data context is
        /// an AutoTrainingSessionItemViewModel. Other idioms keep the XAML defaults. Repeated size
        /// changes reapply the same values.
        /// </summary>
        private void OnSizeChanged (object sender, EventArgs e)
        {
            if (Width > 0 && Height > 0) {
                if (DeviceInfo.Idiom == DeviceIdiom.Phone) {
                    var viewModel = DataContext as AutoTrainingSessionItemViewModel;
                    if (viewModel != null) {
                        SetControlsForPhone(viewModel);
                    }
                }
            }
        }

        private void SetControlsForPhone(AutoTrainingSessionItemViewModel viewModel)
        {
            // A count of 3 or more triggers the compact sizes; a count of 2 leaves the defaults
            // unchanged.
            if (viewModel.CountConnectedItems > 2) {
                TimeLabelView.HeightRequestImage = 16;
                TimeLabelView.WidthRequestImage = 16;

                // These resource keys must exist in the application resources, and each value must
                // be a Style for the cast to succeed.
                TimeLabelView.TitleStyle = (Style)Application.Current.Resources["BoldBaseFontStyle"];

                TabBorderView.TitleStyle = (Style)Application.Current.Resources["BoldCaptionFontStyle"];
                TabBorderView.ActionTabHeightRequest = 22;
                TabBorderView.HeightRequestImage = 22;
                TabBorderView.WidthRequestImage = 22;
            }
        }

        /// <summary>
        /// Returns the stack hosted inside SensorControls, so the base cell works with this
        /// layout's instance.
        /// </summary>
        public override Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View.VentilationStackView GetVentilationStack()
        {
            return SensorControls.VentilationStack;
        }
    }
}
