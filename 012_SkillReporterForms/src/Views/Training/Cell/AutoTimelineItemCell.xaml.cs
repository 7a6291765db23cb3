using Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View;

using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Views.Base.Cells;


namespace SkillReporter.Forms.Views.Training.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoTimelineItemCell : BaseTrainingSessionItemCell
    {
        public AutoTimelineItemCell()
        {
            this.InitializeComponent();
        }

        public async Task UpdateSensorControls(VentilationStackView ventilations)
        {
            this.SensorControls.UpdateVentilationStack(ventilations);
            // The short delay means callers resume only after a yield following the stack update.
            await Task.Delay(1);
        }

        public override VentilationStackView GetVentilationStack()
        {
            return this.SensorControls.VentilationStack;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            var isPortrait = CurrentPageHelper.Orientation == DeviceOrientation.Portrait;
            // Height is set before the base call so this layout pass sees it; any orientation
            // other than portrait, including unknown ones, gets 500.
            this.GridContainer.HeightRequest = isPortrait ? 400 : 500;
            
            base.OnSizeAllocated(width, height);
        }
    }
}
