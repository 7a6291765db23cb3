using System.Windows.Input;
using SkillReporter.Core.Models.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;

namespace SkillReporter.Forms.Components.StatisticControls.Session
{
    /// <summary>
    /// The ventilation card of a session result: total and pre-ventilations, the volume bars,
    /// rate or cycle and the average volume, or "no data" while IsDataAvailable is false. All
    /// values come in through the bindable properties below, which the XAML reads by name.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticVentilationView : ContentView
    {
        #region Dependency Properties

        /// <summary>
        /// Each property below is read by name from the XAML, so renaming one must be matched
        /// there.
        /// </summary>
        public static readonly BindableProperty AverageCycleProperty =
            BindableProperty.Create(nameof(AverageCycle), typeof(string), typeof(StatisticVentilationView), null);

        public string AverageCycle
        {
            get => (string)GetValue(AverageCycleProperty);
            set => SetValue(AverageCycleProperty, value);
        }

        /// <summary>
        /// Zero until the caller sets a volume.
        /// </summary>
        public static readonly BindableProperty AverageVentilationVolumeProperty =
            BindableProperty.Create(nameof(AverageVentilationVolume), typeof(int), typeof(StatisticVentilationView), 0);

        public int AverageVentilationVolume
        {
            get => (int)GetValue(AverageVentilationVolumeProperty);
            set => SetValue(AverageVentilationVolumeProperty, value);
        }

        public static readonly BindableProperty CompressionRateProperty =
            BindableProperty.Create(nameof(CompressionRate), typeof(int), typeof(StatisticVentilationView), 0);

        public int CompressionRate
        {
            get => (int)GetValue(CompressionRateProperty);
            set => SetValue(CompressionRateProperty, value);
        }

        /// <summary>
        /// Zero until set.
        /// </summary>
        public static readonly BindableProperty ExpectedPreVentilationsCountProperty =
            BindableProperty.Create(nameof(ExpectedPreVentilationsCount), typeof(int), typeof(StatisticVentilationView), 0);

        public int ExpectedPreVentilationsCount
        {
            get => (int)GetValue(ExpectedPreVentilationsCountProperty);
            set => SetValue(ExpectedPreVentilationsCountProperty, value);
        }

        /// <summary>
        /// The volume values and bounds are strings shown as given; no number formatting happens in
        /// this class. They default to "0" so the bars have text before data arrives.
        /// </summary>
        public static readonly BindableProperty GoodVolumeValueProperty =
            BindableProperty.Create(nameof(GoodVolumeValue), typeof(string), typeof(StatisticVentilationView), "0");

        public string GoodVolumeValue
        {
            get => (string)GetValue(GoodVolumeValueProperty);
            set => SetValue(GoodVolumeValueProperty, value);
        }

        /// <summary>
        /// False by default, so pre-ventilation figures count as absent unless the caller says
        /// otherwise.
        /// </summary>
        public static readonly BindableProperty HasPreventilationsProperty =
            BindableProperty.Create(nameof(HasPreventilations), typeof(bool), typeof(StatisticVentilationView), false);

        public bool HasPreventilations
        {
            get => (bool)GetValue(HasPreventilationsProperty);
            set => SetValue(HasPreventilationsProperty, value);
        }

        public static readonly BindableProperty HighVolumeValueProperty =
            BindableProperty.Create(nameof(HighVolumeValue), typeof(string), typeof(StatisticVentilationView), "0");

        public string HighVolumeValue
        {
            get => (string)GetValue(HighVolumeValueProperty);
            set => SetValue(HighVolumeValueProperty, value);
        }

        public static readonly BindableProperty InfoCommandProperty =
            BindableProperty.Create(nameof(InfoCommand), typeof(ICommand), typeof(StatisticVentilationView), null);

        public ICommand InfoCommand
        {
            get => (ICommand)GetValue(InfoCommandProperty);
            set => SetValue(InfoCommandProperty, value);
        }

        /// <summary>
        /// Defaults to true, so the card shows its figures until the caller reports there is no
        /// data.
        /// </summary>
        public static readonly BindableProperty IsDataAvailableProperty =
            BindableProperty.Create(nameof(IsDataAvailable), typeof(bool), typeof(StatisticVentilationView), true);

        public bool IsDataAvailable
        {
            get => (bool)GetValue(IsDataAvailableProperty);
            set => SetValue(IsDataAvailableProperty, value);
        }

        /// <summary>
        /// The only switch here that defaults to true.
        /// </summary>
        public static readonly BindableProperty IsLowBarEnabledProperty =
            BindableProperty.Create(nameof(IsLowBarEnabled), typeof(bool), typeof(StatisticVentilationView), true);

        public bool IsLowBarEnabled
        {
            get => (bool)GetValue(IsLowBarEnabledProperty);
            set => SetValue(IsLowBarEnabledProperty, value);
        }

        /// <summary>
        /// Both rate flags default to false, so rate display is off unless the caller turns it on.
        /// </summary>
        public static readonly BindableProperty IsVentilationRateEnabledProperty =
            BindableProperty.Create(nameof(IsVentilationRateEnabled), typeof(bool), typeof(StatisticVentilationView), false);

        public bool IsVentilationRateEnabled
        {
            get => (bool)GetValue(IsVentilationRateEnabledProperty);
            set => SetValue(IsVentilationRateEnabledProperty, value);
        }

        public static readonly BindableProperty IsVentilationRateVisibleProperty =
            BindableProperty.Create(nameof(IsVentilationRateVisible), typeof(bool), typeof(StatisticVentilationView), false);

        public bool IsVentilationRateVisible
        {
            get => (bool)GetValue(IsVentilationRateVisibleProperty);
            set => SetValue(IsVentilationRateVisibleProperty, value);
        }

        public static readonly BindableProperty LowVolumeValueProperty =
            BindableProperty.Create(nameof(LowVolumeValue), typeof(string), typeof(StatisticVentilationView), "0");

        public string LowVolumeValue
        {
            get => (string)GetValue(LowVolumeValueProperty);
            set => SetValue(LowVolumeValueProperty, value);
        }

        public static readonly BindableProperty PreVentilationCountProperty =
            BindableProperty.Create(nameof(PreVentilationCount), typeof(int), typeof(StatisticVentilationView), 0);

        public int PreVentilationCount
        {
            get => (int)GetValue(PreVentilationCountProperty);
            set => SetValue(PreVentilationCountProperty, value);
        }

        /// <summary>
        /// Until set, this holds the enum's zero value.
        /// </summary>
        public static readonly BindableProperty ProtocolProperty =
            BindableProperty.Create(nameof(Protocol), typeof(ResuscitationProtocolType), typeof(StatisticVentilationView), default(ResuscitationProtocolType));

        public ResuscitationProtocolType Protocol
        {
            get => (ResuscitationProtocolType)GetValue(ProtocolProperty);
            set => SetValue(ProtocolProperty, value);
        }

        /// <summary>
        /// Null until the caller supplies limits.
        /// </summary>
        public static readonly BindableProperty RateLimitsProperty =
            BindableProperty.Create(nameof(RateLimits), typeof(Limits), typeof(StatisticVentilationView), null);

        public Limits RateLimits
        {
            get => (Limits)GetValue(RateLimitsProperty);
            set => SetValue(RateLimitsProperty, value);
        }

        public static readonly BindableProperty ScoreProperty =
            BindableProperty.Create(nameof(Score), typeof(int), typeof(StatisticVentilationView), 0);

        public int Score
        {
            get => (int)GetValue(ScoreProperty);
            set => SetValue(ScoreProperty, value);
        }

        public static readonly BindableProperty TotalVentilationsProperty =
            BindableProperty.Create(nameof(TotalVentilations), typeof(int), typeof(StatisticVentilationView), 0);

        public int TotalVentilations
        {
            get => (int)GetValue(TotalVentilationsProperty);
            set => SetValue(TotalVentilationsProperty, value);
        }

        /// <summary>
        /// VolumeFrom and VolumeTo default to "0", the same as the other volume strings.
        /// </summary>
        public static readonly BindableProperty VolumeFromProperty =
            BindableProperty.Create(nameof(VolumeFrom), typeof(string), typeof(StatisticVentilationView), "0");

        public string VolumeFrom
        {
            get => (string)GetValue(VolumeFromProperty);
            set => SetValue(VolumeFromProperty, value);
        }

        public static readonly BindableProperty VolumeToProperty =
            BindableProperty.Create(nameof(VolumeTo), typeof(string), typeof(StatisticVentilationView), "0");

        public string VolumeTo
        {
            get => (string)GetValue(VolumeToProperty);
            set => SetValue(VolumeToProperty, value);
        }

        #endregion

        /// <summary>
        /// InitializeComponent has to run here, or the view has no content and no bindings.
        /// </summary>
        public StatisticVentilationView()
        {
            InitializeComponent();
        }
    }
}
