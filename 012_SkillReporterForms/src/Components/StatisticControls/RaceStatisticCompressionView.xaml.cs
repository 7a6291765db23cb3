/*
 * Exposes a race's compression statistics as bindable properties on a Grid: mean depth,
 * good-release and good-depth counts, rate with its Limits, hands-on time, total compressions, a
 * large-view flag and an adequate-rate percentage. Each property pairs a one-way BindableProperty
 * with a CLR wrapper that only casts GetValue or forwards to SetValue, and no property has a
 * change callback or validation. The constructor loads the compiled XAML layout.
 */
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.StatisticControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RaceStatisticCompressionView : Grid
    {
        /// <summary>
        /// Mean depth is the only float property, so its default is written as 0f; a boxed int 0
        /// would not match the float return type that BindableProperty.Create checks the default
        /// against.
        /// </summary>
        public static readonly BindableProperty CompressionMeanDepthProperty = BindableProperty.Create(
            "CompressionMeanDepth",
            typeof(float), typeof(RaceStatisticCompressionView), 0f,
            BindingMode.OneWay, null, null, null, null);

        /// <summary>
        /// The good-release and good-depth values are plain ints with a default of 0, and nothing
        /// here limits their range, so any value a binding supplies is stored unchanged.
        /// </summary>
        public static readonly BindableProperty CompressionGoodReleaseProperty = BindableProperty.Create(
            "CompressionGoodRelease",
            typeof(int), typeof(RaceStatisticCompressionView), 0,
            BindingMode.OneWay, null, null, null, null);

        public static readonly BindableProperty CompressionGoodDepthProperty = BindableProperty.Create(
            "CompressionGoodDepth",
            typeof(int), typeof(RaceStatisticCompressionView), 0,
            BindingMode.OneWay, null, null, null, null);

        public static readonly BindableProperty CompressionRateProperty = BindableProperty.Create(
            "CompressionRate",
            typeof(int), typeof(RaceStatisticCompressionView), null,
            BindingMode.OneWay, null, null, null, null);

        /// <summary>
        /// Limits is a reference type with a null default, so RateLimits reads as null until
        /// something sets or binds it, and code reading it must allow for that.
        /// </summary>
        public static readonly BindableProperty RateLimitsProperty = BindableProperty.Create(
            "RateLimits",
            typeof(Limits), typeof(RaceStatisticCompressionView), null,
            BindingMode.OneWay, null, null, null, null);

        public static readonly BindableProperty HandsOnTimePercentProperty = BindableProperty.Create(
            "HandsOnTimePercent",
            typeof(int), typeof(RaceStatisticCompressionView), null,
            BindingMode.OneWay, null, null, null, null);

        public static readonly BindableProperty MeanDepthBarVisibleProperty = BindableProperty.Create(
            "MeanDepthBarVisible",
            typeof(bool), typeof(RaceStatisticCompressionView), null,
            BindingMode.OneWay, null, null, null, null);
 
        public static readonly BindableProperty TotalCompressionsProperty = BindableProperty.Create(
            "TotalCompressions",
            typeof(int), typeof(RaceStatisticCompressionView), 0,
            BindingMode.OneWay, null, null, null, null);

        /// <summary>
        /// This shorter Create overload leaves the validation, change and coercion delegates at
        /// their defaults, which behaves the same as the explicit nulls passed to the other
        /// properties.
        /// </summary>
        public static readonly BindableProperty IsLargeViewProperty = BindableProperty.Create(
            "IsLargeView",
            typeof(bool), typeof(RaceStatisticCompressionView), false,
            BindingMode.OneWay);

        /// <summary>
        /// The percentage is stored exactly as given; nothing here keeps it between 0 and 100.
        /// </summary>
        public static readonly BindableProperty AdequateCompressionRatePercentageProperty = BindableProperty.Create(
            "AdequateCompressionRatePercentage",
            typeof(int), typeof(RaceStatisticCompressionView), 0,
            BindingMode.OneWay, null, null, null, null);
          
        /// <summary>
        /// Every wrapper casts the stored object back to its declared type. Setters go through
        /// SetValue rather than a field, so bindings and property-changed notifications see each
        /// update.
        /// </summary>
        public float CompressionMeanDepth
        {
            get { return (float)GetValue(CompressionMeanDepthProperty); }
            set { SetValue(CompressionMeanDepthProperty, value); }
        }

        public int CompressionGoodRelease
        {
            get { return (int)GetValue(CompressionGoodReleaseProperty); }
            set { SetValue(CompressionGoodReleaseProperty, value); }
        }

        public int CompressionGoodDepth
        {
            get { return (int)GetValue(CompressionGoodDepthProperty); }
            set { SetValue(CompressionGoodDepthProperty, value); }
        }

        public int CompressionRate
        {
            get { return (int)GetValue(CompressionRateProperty); }
            set { SetValue(CompressionRateProperty, value); }
        }

        public Limits RateLimits
        {
            get => (Limits) GetValue (RateLimitsProperty);
            set => SetValue (RateLimitsProperty, value);
        }

        public int HandsOnTimePercent
        {
            get { return (int)GetValue(HandsOnTimePercentProperty); }
            set { SetValue(HandsOnTimePercentProperty, value); }
        }
 
        public bool MeanDepthBarVisible
        {
            get { return (bool)GetValue(MeanDepthBarVisibleProperty); }
            set { SetValue(MeanDepthBarVisibleProperty, value); }
        }
 
        public int TotalCompressions
        {
            get => (int) GetValue (TotalCompressionsProperty);
            set => SetValue (TotalCompressionsProperty, value);
        }

        public bool IsLargeView
        {
            get => (bool) GetValue (IsLargeViewProperty);
            set => SetValue (IsLargeViewProperty, value);
        }

        public int AdequateCompressionRatePercentage
        {
            get => (int) GetValue (AdequateCompressionRatePercentageProperty);
            set => SetValue (AdequateCompressionRatePercentageProperty, value);
        }

        /// <summary>
        /// InitializeComponent builds the child elements declared in the XAML, so it must run
        /// before any of them are used.
        /// </summary>
        public RaceStatisticCompressionView()
        {
            InitializeComponent();
        }
    }
}
