using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Forms.Views.Base.Cells;
using SkillReporter.Forms.Views.Training.Cell;
using Xamarin.Forms;

namespace SkillReporter.Forms.Views.Training
{
    public partial class AutoTrainingPage : MvxNestableContentPage<AutoTrainingViewModel>
    {
        /// <summary>
        /// Builds one session cell per template use; each cell binds to the page's view model
        /// through source: Page, since the cell's own binding context is its session item.
        /// </summary>
        private object LoadDataTemplate()
        {
            var cell = new AutoTrainingSessionItemCell();

            cell.SetBinding(BaseTrainingSessionItemCell.IsPreviewSessionProperty,
                new Binding("ViewModel.IsPreviewSession", source: Page));

            var trainingViewBinding = new Binding("ViewModel.TrainingView",
                converter: (IValueConverter)FindTemplateResource("EnumEqualsConverter"),
                converterParameter: TrainingView.Idle,
                source: Page);

            // A MultiBinding with one child turns true exactly when TrainingView equals Idle; more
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
        /// Page resources take precedence; a key missing there falls through to the application
        /// dictionary.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
