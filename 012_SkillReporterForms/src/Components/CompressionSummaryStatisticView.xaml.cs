/*
 * Shows a compression summary as a Grid whose values come in through bindable properties, and
 * moves a mean-depth bar inside a compression stack according to the mean depth and the rate
 * limits. The bar is placed in two cases: when MeanDepthValue changes, through its
 * property-changed callback, and on each size allocation. Each size allocation also applies the
 * large-view font styles and sets label margins in proportion to the stack's height. The placement
 * waits until MeanDepthValue and RateLimits are set and both containers have a real height.
 */
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Presentation.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionSummaryStatisticView : Grid
    {
        /// <summary>
        /// The width and height properties only carry values, 179 and 96 by default; nothing in
        /// this class reads them.
        /// </summary>
        public static readonly BindableProperty CompressionHeightProperty = BindableProperty.Create(nameof(CompressionHeight), typeof(int), typeof(CompressionSummaryStatisticView), 179, BindingMode.OneWay, null, null, null, null, null);
        public int CompressionHeight
        {
            get => (int)GetValue(CompressionHeightProperty);
            set => SetValue(CompressionHeightProperty, value);
        }

        public static readonly BindableProperty CompressionWidthProperty = BindableProperty.Create(nameof(CompressionWidth), typeof(int), typeof(CompressionSummaryStatisticView), 96, BindingMode.OneWay, null, null, null, null, null);
        public int CompressionWidth
        {
            get => (int)GetValue(CompressionWidthProperty);
            set => SetValue(CompressionWidthProperty, value);
        }

        public static readonly BindableProperty IsLargeViewProperty = BindableProperty.Create(nameof(IsLargeView), typeof(bool), typeof(CompressionSummaryStatisticView), false, BindingMode.OneWay, null, null, null, null, null);
        public bool IsLargeView
        {
            get => (bool)GetValue(IsLargeViewProperty);
            set => SetValue(IsLargeViewProperty, value);
        }

        public static readonly BindableProperty CompressionMeanDepthProperty = BindableProperty.Create(nameof(CompressionMeanDepth), typeof(float), typeof(CompressionSummaryStatisticView), 0f, BindingMode.OneWay, null, null, null, null, null);
        public float CompressionMeanDepth
        {
            get => (float)GetValue(CompressionMeanDepthProperty);
            set => SetValue(CompressionMeanDepthProperty, value);
        }

        public static readonly BindableProperty CompressionGoodReleaseProperty = BindableProperty.Create(nameof(CompressionGoodRelease), typeof(int), typeof(CompressionSummaryStatisticView), 0, BindingMode.OneWay, null, null, null, null, null);
        public int CompressionGoodRelease
        {
            get => (int)GetValue(CompressionGoodReleaseProperty);
            set => SetValue(CompressionGoodReleaseProperty, value);
        }

        public static readonly BindableProperty CompressionGoodDepthProperty = BindableProperty.Create(nameof(CompressionGoodDepth), typeof(int), typeof(CompressionSummaryStatisticView), 0, BindingMode.OneWay, null, null, null, null, null);
        public int CompressionGoodDepth
        {
            get => (int)GetValue(CompressionGoodDepthProperty);
            set => SetValue(CompressionGoodDepthProperty, value);
        }

        public static readonly BindableProperty RateLimitsProperty = BindableProperty.Create(nameof(RateLimits), typeof(Limits), typeof(CompressionRateStatisticView), null, BindingMode.OneWay, null, null, null, null, null);
        public Limits RateLimits
        {
            get => (Limits)GetValue(RateLimitsProperty);
            set => SetValue(RateLimitsProperty, value);
        }

        /// <summary>
        /// The default of -1 means no depth has been set yet, and SetCompressionBarPosition does
        /// nothing while it holds. UpdateMeanDepthPosition runs on every change, so the bar moves
        /// without waiting for a new layout pass.
        /// </summary>
        public static readonly BindableProperty MeanDepthValueProperty = BindableProperty.Create(nameof(MeanDepthValue), typeof(int), typeof(CompressionSummaryStatisticView), -1, BindingMode.OneWay, null, UpdateMeanDepthPosition, null, null, null);
        public int MeanDepthValue
        {
            get => (int)GetValue(MeanDepthValueProperty);
            set => SetValue(MeanDepthValueProperty, value);
        }

        public static readonly BindableProperty MeanDepthBarVisibleProperty = BindableProperty.Create(nameof(MeanDepthBarVisible), typeof(bool), typeof(CompressionRateStatisticView), null, BindingMode.OneWay, null, null, null, null, null);
        public bool MeanDepthBarVisible
        {
            get => (bool)GetValue(MeanDepthBarVisibleProperty);
            set => SetValue(MeanDepthBarVisibleProperty, value);
        }

        public CompressionSummaryStatisticView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Styles, bar position and margins are all worked out again here, because the bar offset
        /// and margins depend on the allocated heights. IsLargeView has no change callback, so a
        /// new value takes effect only at the next allocation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            UpdateLargeView();
            SetCompressionBarPosition();
            CalculatePaddingForReleaseAndDepth();
        }

        private static void UpdateMeanDepthPosition(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The callback is static, so it recovers the instance from the bindable object before
            // moving the bar.
            if (!(bindable is CompressionSummaryStatisticView view)) return;

            view.SetCompressionBarPosition();
        }

        private void SetCompressionBarPosition()
        {
            // In Xamarin.Forms a height of -1 means the view is not laid out yet, so no offset can
            // be computed from it.
            if (MeanDepthValue == -1 || RateLimits == null || MainContainer.Height == -1 || CompressionStack.Height == -1)
            {
                return;
            }

			// A mean depth above the upper limit sends the bar to the bottom of the stack, 5 units
			// above the edge. TranslateTo animates the move and is not awaited.
			if (RateLimits.UpperLimit < MeanDepthValue)
			{
				CompressionBar.TranslateTo(CompressionBar.TranslationX, CompressionStack.Height - CompressionBar.Height - 5);
				return;
			}

			// The offset is 15% of the container height plus 52% of it scaled by the mean depth
			// over the lower limit. For example, with a container height of 200, mean depth 50 and
			// lower limit 50: percent is 1, depth is 104, adjustment is 30, and the bar moves to
			// 134.
			double containerHeight = StyleHelper.GetActualRelativeHeight(MainContainer, CompressionStack);
			double adjustment = containerHeight * 0.15;
			double percent = MeanDepthValue / (double) RateLimits.LowerLimit;
			double depth = containerHeight * 0.52 * percent;

			CompressionBar.TranslateTo(CompressionBar.TranslationX, adjustment + depth);
        }

        private void CalculatePaddingForReleaseAndDepth()
        {
            // The margins are fractions of the stack height, so they wait until the stack has been
            // laid out.
            if (CompressionStack.Height == -1)
            {
                return;
            }

            // With a stack height of 200, the release labels get a top margin of 14 and the depth
            // labels get a bottom margin of 30.
            GoodReleaseValueLabel.Margin = new Thickness(0, CompressionStack.Height * 0.07, 0, 0);
            GoodReleaseTitleLabel.Margin = new Thickness(0, CompressionStack.Height * 0.07, 0, 0);
            GoodDepthValueLabel.Margin = new Thickness(0, 0, 0, CompressionStack.Height * 0.15);
            GoodDepthTitleLabel.Margin = new Thickness(0, 0, 0, CompressionStack.Height * 0.15);
        }

        private void UpdateLargeView()
        {
            // Styles are applied only when IsLargeView is true. Nothing here puts the earlier
            // styles back if it later becomes false.
            if (IsLargeView)
            {
                var mediumFontStyle = StyleHelper.GetStyle("MediumFontStyle");
                var boldMediumFontStyle = StyleHelper.GetStyle("BoldMediumFontStyle");

                DepthUnitsLabel.Style = boldMediumFontStyle;
                DepthUnitsTitleLabel.Style = mediumFontStyle;
                GoodReleaseValueLabel.Style = boldMediumFontStyle;
                GoodDepthValueLabel.Style = boldMediumFontStyle;
                GoodReleaseTitleLabel.Style = mediumFontStyle;
                GoodDepthTitleLabel.Style = mediumFontStyle;
            }
        }
    }
}
