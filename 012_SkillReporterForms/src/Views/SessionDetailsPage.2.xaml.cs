using System;
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Forms.Views.Base;

namespace SkillReporter.Forms.Views
{
    public partial class SessionDetailsPage : BaseContentPage<SessionDetailsViewModel>
    {
        /// <summary>
        /// Redraws every chart and axis on the page after a short delay; a failure in any one of
        /// them stops the remaining refreshes.
        /// </summary>
        private async Task RefreshAsync()
        {
            try
            {
                // Gives the page time to be shown and laid out before the charts redraw.
                await Task.Delay(100);
                CompressionsChart.Refresh();
                CompressionRateChart.Refresh();
                VentilationsChart.Refresh();
                VentilationsRateChart.Refresh();
                TimeChart.Refresh();
                PausesAxis.Refresh();
                HandPositionAxis.Refresh();
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                // Rethrows after reporting so the caller still sees the failure.
                throw;
            }
        }
    }
}
