/*
 * Shows a compression rate statistic as a Grid whose bindable properties feed a child rate view
 * and the labels defined in its XAML. Setting CompressionRate or RateLimits passes the new value
 * straight to RateStackView through each property's change callback, so those callbacks rely on
 * InitializeComponent having created that child. IsLargeView enlarges the child and restyles three
 * labels. AdequateCompressionRatePercentage drives the computed IsGoodCompressionRateVisible flag
 * by raising a change notification for it.
 */
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionRateStatisticView : Grid {
        public static readonly BindableProperty CompressionRateProperty = BindableProperty.Create(
            nameof(CompressionRate),
            typeof(int),
            typeof(CompressionRateStatisticView),
            null,
            BindingMode.TwoWay,
            null,
            OnCompressionRateChanged);

        public int CompressionRate {
            get => (int)GetValue(CompressionRateProperty);
            set => SetValue(CompressionRateProperty, value);
        }

        public static readonly BindableProperty RateLimitsProperty = BindableProperty.Create(
            nameof(RateLimits),
            typeof(Zalrevel.LifeDesign.XamarinQcpr.Components.Common.Limits), typeof(CompressionRateStatisticView),
            null,
            BindingMode.TwoWay,
            null,
            OnRateLimitsChanged);

        public Zalrevel.LifeDesign.XamarinQcpr.Components.Common.Limits RateLimits {
            get => (Zalrevel.LifeDesign.XamarinQcpr.Components.Common.Limits)GetValue(RateLimitsProperty);
            set => SetValue(RateLimitsProperty, value);
        }

        public static readonly BindableProperty IsLargeViewProperty = BindableProperty.Create(
            nameof(IsLargeView),
            typeof(bool), typeof(CompressionRateStatisticView),
            false,
            BindingMode.TwoWay,
            null,
            OnIsLargeViewChanged);

        public bool IsLargeView {
            get => (bool)GetValue(IsLargeViewProperty);
            set => SetValue(IsLargeViewProperty, value);
        }

        /// <summary>
        /// Defaults to -1, which keeps IsGoodCompressionRateVisible false until a percentage of
        /// zero or more is set.
        /// </summary>
        public static readonly BindableProperty AdequateCompressionRatePercentageProperty = BindableProperty.Create(
            nameof(AdequateCompressionRatePercentage),
            typeof(int), typeof(CompressionRateStatisticView),
            -1,
            BindingMode.TwoWay,
            null,
            OnAdequateCompressionRatePercentageChanged);

        public int AdequateCompressionRatePercentage {
            get => (int)GetValue(AdequateCompressionRatePercentageProperty);
            set => SetValue(AdequateCompressionRatePercentageProperty, value);
        }

        /// <summary>
        /// Computed rather than stored, so bindings only learn of a new value because the
        /// AdequateCompressionRatePercentage callback raises PropertyChanged under this name; for
        /// example 0 gives true and -1 gives false.
        /// </summary>
        public bool IsGoodCompressionRateVisible => AdequateCompressionRatePercentage >= 0;

        public CompressionRateStatisticView() {
            InitializeComponent();
        }

        /// <summary>
        /// Only a true value acts, sizing the rate view to 170 by 110 and giving the percentage,
        /// value and title labels the shared bold medium style; a false value changes nothing, so
        /// any earlier size and styles stay in place.
        /// </summary>
        private void IsLargeViewChanged(bool newValue) {

            if ((newValue) && (RateStackView != null)) {
                RateStackView.WidthRequest = 170;
                RateStackView.HeightRequest = 110;

                var boldMediumFontStyle = StyleHelper.GetStyle("BoldMediumFontStyle");
                GoodCompressionRatePercentageLabel.Style = boldMediumFontStyle;
                CompressionRateValueLable.Style = boldMediumFontStyle;
                CompressionRateTitleLable.Style = boldMediumFontStyle;

            }

        }

        private void CompressionRateChanged(int newValue) {
            RateStackView.RateValue = newValue;
        }

        /// <summary>
        /// The string must match the property name exactly, or views bound to the visibility flag
        /// will not refresh.
        /// </summary>
        private static void OnAdequateCompressionRatePercentageChanged(BindableObject bindable, object oldValue, object newValue) {
            ((CompressionRateStatisticView)bindable).OnPropertyChanged("IsGoodCompressionRateVisible");
        }

        /// <summary>
        /// Casts the incoming value directly and hands it to the child rate view, which uses it as
        /// the limits for the rate display.
        /// </summary>
        private static void OnRateLimitsChanged(BindableObject bindable, object oldValue, object newValue) {
            ((CompressionRateStatisticView)bindable).RateStackView.RateLimits = (Zalrevel.LifeDesign.XamarinQcpr.Components.Common.Limits)newValue;
        }


        private static void OnCompressionRateChanged(BindableObject bindable, object oldValue, object newValue) {
            ((CompressionRateStatisticView)bindable).CompressionRateChanged((int)newValue);
        }

        /// <summary>
        /// Checks the type before calling, so a bindable of another type is ignored instead of
        /// throwing as the direct casts in the other callbacks would.
        /// </summary>
        private static void OnIsLargeViewChanged(BindableObject bindable, object oldValue, object newValue) {
            if (bindable is CompressionRateStatisticView view) {
                view.IsLargeViewChanged((bool)newValue);
            }
        }
    }
}
