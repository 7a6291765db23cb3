using System;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Forms.Views.Base.Cells;
using Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View;

namespace SkillReporter.Forms.Views.Training.Cell
{
    public partial class TimelineItemCell  : BaseTrainingSessionItemCell
    {
        /// <summary>
        /// Clears this cell's ventilation stack, then after a short wait refills it with the given
        /// stack's bars in reverse order on the main thread.
        /// </summary>
        public override async Task ActivateCompressionsColumn(VentilationStackView ventilations)
        {
            // Reset runs before the try, so an exception from it skips the central handler.
            SensorControls.VentilationStack.Reset();
            try
            {
                await Task.Delay(500);
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    SensorControls.VentilationStack.Replace(ventilations.GetBars().Reverse());
                });
            }
            catch ( Exception e )
            {
                // Errors are reported centrally, then rethrown so awaiting callers still see the
                // failure.
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }
    }
}
