/*
 * A Xamarin.Forms layout control that draws a total duration and up to three part durations as
 * horizontal bars. Each part bar's requested width is its share of AllTime, scaled to the width
 * that layout has given allTimeBoxView. Bars are redrawn whenever one of the four time properties
 * changes and again when MainContainerSizeChanged runs. This second trigger matters because times
 * bound before layout cannot be drawn until that box has a real width.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompressionFractionStatisticView : StackLayout
	{
		/// <summary>
		/// The total every part is measured against. Its default of TimeSpan.Zero makes TryDrawBars
		/// do nothing until a non-zero total arrives.
		/// </summary>
		public static readonly BindableProperty AllTimeProperty =
			BindableProperty.Create(nameof(AllTime), typeof(System.TimeSpan), typeof(CompressionFractionStatisticView), System.TimeSpan.Zero);

		public System.TimeSpan AllTime
		{
			get { return (System.TimeSpan)GetValue(AllTimeProperty); }
			set { SetValue(AllTimeProperty, value); }
		}


		/// <summary>
		/// Title strings are stored as bindable values with an empty default, and changing them
		/// never triggers a redraw.
		/// </summary>
		public static readonly BindableProperty AllTimeTitleProperty =
			BindableProperty.Create(nameof(AllTimeTitle), typeof(string), typeof(CompressionFractionStatisticView), string.Empty);

		public string AllTimeTitle
		{
			get { return (string)GetValue(AllTimeTitleProperty); }
			set { SetValue(AllTimeTitleProperty, value); }
		}

		public static readonly BindableProperty FirstParameterTimeProperty =
			BindableProperty.Create(nameof(FirstParameterTime), typeof(System.TimeSpan), typeof(CompressionFractionStatisticView), System.TimeSpan.Zero);

		public System.TimeSpan FirstParameterTime
		{
			get { return (System.TimeSpan)GetValue(FirstParameterTimeProperty); }
			set { SetValue(FirstParameterTimeProperty, value); }
		}

		public static readonly BindableProperty FirstParameterTitleProperty =
			BindableProperty.Create(nameof(FirstParameterTitle), typeof(string), typeof(CompressionFractionStatisticView), string.Empty);

		public string FirstParameterTitle
		{
			get { return (string)GetValue(FirstParameterTitleProperty); }
			set { SetValue(FirstParameterTitleProperty, value); }
		}

		public static readonly BindableProperty SecondParameterTimeProperty =
			BindableProperty.Create(nameof(SecondParameterTime), typeof(System.TimeSpan), typeof(CompressionFractionStatisticView), System.TimeSpan.Zero);

		public System.TimeSpan SecondParameterTime
		{
			get { return (System.TimeSpan)GetValue(SecondParameterTimeProperty); }
			set { SetValue(SecondParameterTimeProperty, value); }
		}

		public static readonly BindableProperty SecondParameterTitleProperty =
			BindableProperty.Create(nameof(SecondParameterTitle), typeof(string), typeof(CompressionFractionStatisticView), string.Empty);

		public string SecondParameterTitle
		{
			get { return (string)GetValue(SecondParameterTitleProperty); }
			set { SetValue(SecondParameterTitleProperty, value); }
		}

		public static readonly BindableProperty ThirdParameterTimeProperty =
			BindableProperty.Create(nameof(ThirdParameterTime), typeof(System.TimeSpan), typeof(CompressionFractionStatisticView), System.TimeSpan.Zero);

		public System.TimeSpan ThirdParameterTime
		{
			get { return (System.TimeSpan)GetValue(ThirdParameterTimeProperty); }
			set { SetValue(ThirdParameterTimeProperty, value); }
		}

		public static readonly BindableProperty ThirdParameterTitleProperty =
			BindableProperty.Create(nameof(ThirdParameterTitle), typeof(string), typeof(CompressionFractionStatisticView), string.Empty);

		public string ThirdParameterTitle
		{
			get { return (string)GetValue(ThirdParameterTitleProperty); }
			set { SetValue(ThirdParameterTitleProperty, value); }
		}

		private const double MinPauseWidth = 3;

		public CompressionFractionStatisticView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only the four TimeSpan properties lead to TryDrawBars. Any other property change, titles
		/// included, just goes to the base handler.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == AllTimeProperty.PropertyName ||
				propertyName == FirstParameterTimeProperty.PropertyName ||
				propertyName == SecondParameterTimeProperty.PropertyName ||
				propertyName == ThirdParameterTimeProperty.PropertyName)
			{
				TryDrawBars();
			}
		}

		/// <summary>
		/// Converts each non-zero part into a percentage of AllTime and applies that percentage to
		/// the measured width of allTimeBoxView. For example, with AllTime 60 s, FirstParameterTime
		/// 15 s and a 200-unit box, the percentage is 25 and firstTimeBoxView.WidthRequest becomes
		/// 50. No clamp is applied, so a part longer than AllTime requests more than the full
		/// width.
		/// </summary>
		private void TryDrawBars()
		{
			// Dividing by a zero total is avoided here. A width at or below zero means the view
			// has not been laid out yet, and the later size-change call retries the draw.
			if (AllTime == System.TimeSpan.Zero ||
				allTimeBoxView.Width <= 0)
			{
				return;
			}

			// A zero part is skipped, so its bar keeps whatever WidthRequest it had before.
			if (FirstParameterTime != System.TimeSpan.Zero)
			{
				double firstWidthPercent = FirstParameterTime.TotalSeconds * 100 / AllTime.TotalSeconds;
				firstTimeBoxView.WidthRequest = allTimeBoxView.Width * firstWidthPercent / 100;
			}

			if (SecondParameterTime != System.TimeSpan.Zero)
			{
				double secondWidthPercent = SecondParameterTime.TotalSeconds * 100 / AllTime.TotalSeconds;
				secondTimeBoxView.WidthRequest = allTimeBoxView.Width * secondWidthPercent / 100;
			}

			if (ThirdParameterTime != System.TimeSpan.Zero)
			{
				double thirdWidthPercent = ThirdParameterTime.TotalSeconds * 100 / AllTime.TotalSeconds;
				thirdTimeBoxView.WidthRequest = allTimeBoxView.Width * thirdWidthPercent / 100;
			}
		}

		/// <summary>
		/// Recomputes the bar widths from the new allTimeBoxView width after a resize.
		/// </summary>
		private void MainContainerSizeChanged(object sender, System.EventArgs e)
		{
			TryDrawBars();
		}
   }
}
