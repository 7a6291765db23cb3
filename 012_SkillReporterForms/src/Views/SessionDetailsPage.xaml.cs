/*
 * Shows one session's compression, rate, ventilation and time charts from a view model, and fits
 * the page margins to the device idiom and orientation. When a view model is attached, the page
 * copies its chart mask positions into the chart styles and subscribes to its events. When the
 * view model signals that its synchronisation context is ready, the charts get their data and
 * styles and are drawn on the main thread. A horizontal pan scrolls the timeline through the view
 * model, and the page keeps the offset already applied during the current drag.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.DataClasses;
using Zalrevel.Life.Charts.Enums;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Forms.Controls;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Styles.Charts;
using SkillReporter.Forms.Views.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.Xaml;
using TaskExtensions = SkillReporter.Core.Infrastructure.Extensions.TaskExtensions;

namespace SkillReporter.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxModalPresentation(Animated = false)]
	public partial class SessionDetailsPage : BaseContentPage<SessionDetailsViewModel>
	{
		/// <summary>
		/// Both margin pairs are chosen once, when the page is created, from the device idiom:
		/// phones get tighter margins than other idioms.
		/// </summary>
		private Thickness PortraitParentMargin = DeviceInfo.Idiom == DeviceIdiom.Phone ? new Thickness(12, 16, 12, 16) : new Thickness(20, 20, 20, 16);
		private Thickness LandscapeParentMargin = DeviceInfo.Idiom == DeviceIdiom.Phone ? new Thickness(45, 16, 45, 16) : new Thickness(48, 20, 48, 24);
		private double currentPanPosition = 0;

		public SessionDetailsPage()
		{
			InitializeComponent();
		}

		protected override void OnViewModelSet()
		{
			// Handlers are removed before being added again, so setting the view model a second
			// time leaves one subscription per event; removing a handler that was never added has
			// no effect.
			ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
			ViewModel.SynchronisationContexInitialized -= OnSynchronisationContexInitialized;

			base.OnViewModelSet();

			// Mask positions are copied into the styles before the synchronisation handler is
			// attached, so the styles already hold them when RefreshCharts first draws.
			InitializeMasksPositionOnCharts();

			ViewModel.PropertyChanged += OnViewModelPropertyChanged;
			ViewModel.SynchronisationContexInitialized += OnSynchronisationContexInitialized;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// This runs on every size allocation, so a rotation switches between the portrait and
			// landscape margins.
			GridContainer.Margin = CurrentPageHelper.Orientation == DeviceOrientation.Portrait ? PortraitParentMargin : LandscapeParentMargin;

			// On phones the summary label orientation is never changed here; on other idioms
			// portrait stacks the labels vertically and landscape lays them out horizontally.
			if (DeviceInfo.Idiom != DeviceIdiom.Phone)
			{
				SummaryScoreView.LabelViewOrientation = CurrentPageHelper.Orientation == DeviceOrientation.Portrait ? StackOrientation.Vertical : StackOrientation.Horizontal;
			}
		}

		private void InitializeMasksPositionOnCharts()
		{
			CompressionsChartStyle.LowerMaskYValue = ViewModel.LowerCompressionsChartMaskRelativePercentagePosition;
			CompressionsChartStyle.UpperMaskYValue = ViewModel.UpperCompressionsChartMaskRelativePercentagePosition;
			RateChartStyle.LowerMaskYValue = ViewModel.LowerCompressionRateChartMaskRelativePercentagePosition;
			RateChartStyle.UpperMaskYValue = ViewModel.UpperCompressionRateChartMaskRelativePercentagePosition;

			VentilationsChartStyle.LowerMaskYValue = ViewModel.LowerVentilationsChartMaskRelativePercentagePosition;
			VentilationsChartStyle.UpperMaskYValue = ViewModel.UpperVentilationsChartMaskRelativePercentagePosition;
			VentilationRateChartStyle.LowerMaskYValue = ViewModel.LowerVentilationRateChartMaskRelativePercentagePosition;
			VentilationRateChartStyle.UpperMaskYValue = ViewModel.UpperVentilationRateChartMaskRelativePercentagePosition;
		}

		private Task RefreshCharts()
		{
			// The charts take the view model's data and their page styles (the XAML binds both);
			// the tags name each style in the drawing log.
			CompressionsChart.ChartData = ViewModel.CompressionsChartData;
			CompressionsChartStyle.Tag = "CompressionsChartStyle_TAG";
			CompressionsChart.ChartStyle = CompressionsChartStyle;

			PausesAxis.AxisData = ViewModel.PausesAxisData;

			HandPositionAxis.AxisData = ViewModel.HandPositionAxisData;

			CompressionRateChart.ChartData = ViewModel.CompressionRateChartData;
			RateChartStyle.Tag = "CompressionRateChartStyle_TAG";
			CompressionRateChart.ChartStyle = RateChartStyle;

			VentilationsChart.ChartData = ViewModel.VentilationsChartData;
			VentilationsChartStyle.Tag = "VentilationsChartStyle_TAG";
			VentilationsChart.ChartStyle = VentilationsChartStyle;

			VentilationsRateChart.ChartData = ViewModel.VentilationRateChartData;
			VentilationRateChartStyle.Tag = "VentilationsRateChartStyle_TAG";
			VentilationsRateChart.ChartStyle = VentilationRateChartStyle;

			TimeChart.AxisData = ViewModel.TimeAxisData;
			TimeChart.Refresh();

			// Drawing starts only after all data and styles are set.
			CompressionsChart.Refresh();
			CompressionRateChart.Refresh();
			VentilationsChart.Refresh();
			VentilationsRateChart.Refresh();
			// All the work above is synchronous; the completed task lets the method match the
			// Func<Task> overload of InvokeOnMainThreadAsync.
			return Task.CompletedTask;
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(SessionDetailsViewModel.IsFullScreenTimelineEnabled))
			{
				// Only the ventilations chart style follows the full-screen timeline flag, and
				// changes to any other property are ignored.
				VentilationsChartStyle.IsFullVisible = ViewModel.IsFullScreenTimelineEnabled;
			}
		}

		private void OnSynchronisationContexInitialized(object sender, EventArgs e)
		{
			// The refresh is sent to the main thread because it sets properties on chart controls;
			// the returned task is not awaited by this handler.
			MainThread.InvokeOnMainThreadAsync(RefreshCharts).Forget();
		}

		private void PanGestureRecognizerPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
			{
				case GestureStatus.Running:
					// TotalX is cumulative from the start of the gesture, so a drag that turns back
					// needs no reset. currentPanPosition is the offset already applied in this drag;
					// the view model returns the step still to apply.
					var step = currentPanPosition;
					// For example, if 10 units were already applied and TotalX is now 30, a
					// returned step of 20 brings currentPanPosition to 30.
					ViewModel.ScrollTimeline(e.TotalX, CompressionsChart.Width, ref step);
					currentPanPosition += step;
					break;
				// The offset is reset only on completion, so the next drag starts from zero;
				// Started and Canceled leave it unchanged.
				case GestureStatus.Completed:
					currentPanPosition = 0;
					break;
			}
		}

        /// <summary>
        /// Waits 100 ms, then redraws the four charts, the time chart and both axes without
        /// reassigning their data or styles. An exception is passed to AsyncErrorHandler and then
        /// rethrown, so the caller still sees the faulted task.
        /// </summary>
        private async Task RefreshAsync()
        {
            try
            {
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
                throw;
            }
        }
	}
}
