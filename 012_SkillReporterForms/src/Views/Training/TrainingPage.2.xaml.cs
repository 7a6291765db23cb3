using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Forms.Views.Base.Cells;
using SkillReporter.Forms.Views.Training.Cell;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class TrainingPage : MvxNestableContentPage<TrainingViewModel>
    {
        private DataTemplate CreateSessionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new TrainingSessionItemCell();

                // Source is the page, not the cell's BindingContext, because each cell's context
                // is its session item; the page's ViewModel holds the session-wide state.
                cell.SetBinding(BaseTrainingSessionItemCell.IsPreviewSessionProperty, new Binding(
                    "ViewModel.SessionState",
                    converter: FindResource<IValueConverter>("EnumEqualsConverter"),
                    converterParameter: SessionState.Preview,
                    source: Page));

                // A MultiBinding with a single child still runs its value through
                // AnyTrueMultiConverter, so further conditions can be added to the list without
                // changing the cell.
                var horizontalSensorViewBinding = new MultiBinding
                {
                    Converter = FindResource<IMultiValueConverter>("AnyTrueMultiConverter")
                };
                horizontalSensorViewBinding.Bindings.Add(new Binding(
                    "ViewModel.TrainingView",
                    converter: FindResource<IValueConverter>("EnumEqualsConverter"),
                    converterParameter: TrainingView.HorizontalSensor,
                    source: Page));

                cell.SetBinding(BaseTrainingSessionItemCell.IsHorizontalSensorViewProperty, horizontalSensorViewBinding);

                return cell;
            });
        }

        private T FindResource<T>(string key) where T : class
        {
            object value = null;
            // Page resources win over application resources; the fallback runs only when the page
            // has no entry for the key.
            if (Resources?.TryGetValue(key, out value) != true)
            {
                Application.Current?.Resources?.TryGetValue(key, out value);
            }

            // Returns null when neither dictionary has the key or the value is not a T.
            return value as T;
        }
    }
}
