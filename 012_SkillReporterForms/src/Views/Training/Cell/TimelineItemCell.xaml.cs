using System;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Core.Enums;
using Zalrevel.Core.Events;
using Zalrevel.Helpers;
using Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View;
using SkillReporter.Core.Helpers.Keys;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Views.Base.Cells;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Training.Cell
{
    public partial class TimelineItemCell : BaseTrainingSessionItemCell
    {
        public TimelineItemCell()
        {
            InitializeComponent();
        }

        public override VentilationStackView GetVentilationStack()
            => this.SensorControls.VentilationStack;

        /// <summary>
        /// Clears compressions, updates this cell's ventilation stack from the given one, then
        /// drives the six bar gauges in two awaited batches.
        /// </summary>
        public async Task UpdateSensorControls(VentilationStackView ventilations)
        {
            this.SensorControls.CompressionStack.HideAll();
            this.SensorControls.VentilationStack.Update(ventilations);
            this.SensorControls.ForceBarStack.ShowDeepCompression();
            // Every gauge is driven to zero first. The second batch starts only after all six zero
            // updates finish, so each gauge moves up from zero rather than from a leftover value.
            await Task.WhenAll(
                SensorControls.RecoilBarStack.Update(0),
                SensorControls.ForceBarStack.Update(0),
                SensorControls.DepthBarStack.Update(0),
                SensorControls.AccuracyBarStack.Update(0),
                SensorControls.HoldsBarStack.Update(0),
                SensorControls.CompressionRateBarStack.Update(0));

            // Each target comes from that gauge's min and max bounds. The rate bounds are read
            // with .Value, so a missing rate bound throws InvalidOperationException here.
            await Task.WhenAll(SensorControls.RecoilBarStack.Update(SimpleMinMaxHelper.GetAvgMaxInBounds(TrafficLightsHelper.RecoilMin, TrafficLightsHelper.RecoilMax)),
                SensorControls.ForceBarStack.Update(SimpleMinMaxHelper.GetAvgMaxInBounds(TrafficLightsHelper.CompressionForceMin, TrafficLightsHelper.CompressionForceMax)),
                SensorControls.DepthBarStack.Update(SimpleMinMaxHelper.GetAvgMaxInBounds(TrafficLightsHelper.CompressionDepthMin, TrafficLightsHelper.CompressionDepthMax)),
                SensorControls.AccuracyBarStack.Update(SimpleMinMaxHelper.GetAvgMaxInBounds(TrafficLightsHelper.CompressionAccuracyMin, TrafficLightsHelper.CompressionAccuracyMax)),
                SensorControls.HoldsBarStack.Update(SimpleMinMaxHelper.GetAvgMaxInBounds(TrafficLightsHelper.ReleaseVelocityMin, TrafficLightsHelper.ReleaseVelocityMax)),
                SensorControls.CompressionRateBarStack.Update(SimpleMinMaxHelper.GetAvgMaxInBounds(TrafficLightsHelper.CompressionRateMin.Value, TrafficLightsHelper.CompressionRateMax.Value)));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Any orientation other than landscape, including an unknown one, gets 500.
            this.GridContainer.HeightRequest = CurrentPageHelper.Orientation == Xamarin.Forms.Internals.DeviceOrientation.Landscape ? 400 : 500;
            base.OnSizeAllocated(width, height);
        }
        protected override void OnResetVentilation(object sender, EventArgs e) => this.SensorControls.VentilationStack.Reset();
        protected override void OnResetCompression(object sender, EventArgs e) => this.SensorControls.CompressionStack.HideAll();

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
