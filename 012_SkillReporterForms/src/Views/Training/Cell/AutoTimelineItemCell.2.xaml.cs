using System;
using System.Linq;
using System.Threading.Tasks;
using SkillReporter.Forms.Views.Base.Cells;
using Xamarin.Essentials;

namespace SkillReporter.Forms.Views.Training.Cell
{
    public partial class AutoTimelineItemCell : BaseTrainingSessionItemCell
    {
        /// <summary>
        /// Refills the ventilation stack from the given view's bars after a reset; the order below
        /// is reset, pause, then replace on the main thread.
        /// </summary>
        private async Task VentilationStack_OnVentilationOccurred(Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View.VentilationStackView ventilations)
        {
            OnResetVentilation(this, EventArgs.Empty);

            // The pause lets the reset show before the bars reappear.
            await Task.Delay(500);

            await Xamarin.Essentials
                    .MainThread
                    .InvokeOnMainThreadAsync(() =>
                    {
                        // Bars are replaced in reverse of the order GetBars returns them.
                        SensorControls.VentilationStack.Replace(ventilations.GetBars().Reverse());
                    });
        }
    }
}
