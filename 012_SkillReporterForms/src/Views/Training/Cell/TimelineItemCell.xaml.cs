/*
 * A cell holding sensor controls with a compression stack and a ventilation stack, which the base
 * cell class reaches through GetVentilationStack and resets through the overridden handlers.
 * UpdateSensorControls hides all compressions and updates this ventilation stack from another one.
 * ActivateCompressionsColumn empties the ventilation stack, waits, then refills it on the main
 * thread with the other stack's bars in reverse order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Helpers;
using Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Views.Base.Cells;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Training.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelineItemCell : BaseTrainingSessionItemCell
    {
        public TimelineItemCell()
        {
            InitializeComponent();
        }

        public override VentilationStackView GetVentilationStack()
            => this.SensorControls.VentilationStack;

        /// <summary>
        /// Clears compressions and updates this cell's ventilation stack from the given one.
        /// </summary>
        public Task UpdateSensorControls(VentilationStackView ventilations)
        {
            this.SensorControls.CompressionStack.HideAll();
            this.SensorControls.VentilationStack.Update(ventilations);
            return Task.CompletedTask;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // This runs on every size allocation, so the height follows orientation changes:
            // landscape gets 400, any other orientation 500.
            this.GridContainer.HeightRequest = CurrentPageHelper.Orientation == Xamarin.Forms.Internals.DeviceOrientation.Landscape ? 400 : 500;
            base.OnSizeAllocated(width, height);
        }
        protected override void OnResetVentilation(object sender, EventArgs e) => this.SensorControls.VentilationStack.Reset();
        protected override void OnResetCompression(object sender, EventArgs e) => this.SensorControls.CompressionStack.HideAll();

        public override async Task ActivateCompressionsColumn(VentilationStackView ventilations)
        {
            SensorControls.VentilationStack.Reset();
            try
            {
                // Replace touches the view, so after the 500 ms delay it is run on the main
                // thread.
                await Task.Delay(500);
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    SensorControls.VentilationStack.Replace(ventilations.GetBars().Reverse());
                });
            }
            catch ( Exception e )
            {
                AsyncErrorHandler.HandleException(e);
                // The error is reported and then rethrown, so the caller's await still fails.
                throw;
            }
        }
    }
}
