/*
 * Shows a ventilation bar stack inside its sensor controls and sets the grid height from the
 * device orientation. When a ventilation occurs, it runs the reset handler, waits half a second,
 * then swaps the shown bars for the incoming stack's bars in reverse order on the main thread.
 */
using Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View;

using System;
using System.Linq;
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
            // The one-millisecond delay makes the method yield after the synchronous update, so
            // callers always resume asynchronously.
            await Task.Delay(1);
        }

        public override VentilationStackView GetVentilationStack()
        {
            return this.SensorControls.VentilationStack;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            var isPortrait = CurrentPageHelper.Orientation == DeviceOrientation.Portrait;
            // Portrait gets 400 and landscape or any other orientation gets 500, set before the
            // base handler runs.
            this.GridContainer.HeightRequest = isPortrait ? 400 : 500;
            
            base.OnSizeAllocated(width, height);
        }

        private async Task VentilationStack_OnVentilationOccurred(Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View.VentilationStackView ventilations)
        {
            OnResetVentilation(this, EventArgs.Empty);

            await Task.Delay(500);

            await Xamarin.Essentials
                    .MainThread
                    .InvokeOnMainThreadAsync(() =>
                    {
                        // Bars are replaced in reverse of the order GetBars returns, and the view
                        // is changed only on the main thread.
                        SensorControls.VentilationStack.Replace(ventilations.GetBars().Reverse());
                    });
        }
    }
}
