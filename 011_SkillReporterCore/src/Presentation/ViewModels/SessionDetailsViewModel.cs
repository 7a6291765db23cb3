/*
 * Drives the details screen for one recorded CPR training session. Prepare receives the session
 * and its back title. Initialize then builds the improvement tips, the timeline window, the export
 * choices, the event and pause lists and the chart data, in that order, because later steps read
 * values set by earlier ones. One FixedCanvasSynchronisationContext holds the visible time window
 * for all charts. ScrollTimeline and OnFullScreenTimeline move that window, and a PropertyChanged
 * handler keeps it between chartStartTime and chartEndTime. Commands delete, rename, export or
 * leave the session, and OnGoBackAsync reports the deleted flag and any new title through
 * CloseCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Events.Abstraction;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions.Abstractions;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Files;
using SkillReporter.Core.Services.Parsing;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using System.ComponentModel;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Abstractions;
using Xamarin.Forms;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.DataProcessing;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

namespace SkillReporter.Core.Presentation.ViewModels
{
    /// <summary>
    /// The screen takes a SessionDetailsParameter and, on going back, completes a
    /// SessionDetailsResult. Most public properties read straight through SessionResult, so they
    /// depend on Prepare having run first.
    /// </summary>
    public class SessionDetailsViewModel : BaseViewModel<SessionDetailsParameter, SessionDetailsResult>
    {
        /// <summary>
        /// Width in seconds of the visible timeline window. InitializeIntervalWindowSec caps both
        /// window widths at the session length, so a 20 s session shows 20 s in either mode.
        /// </summary>
        private const int DefaultIntervalWindowSec = 30;
        private const int FullIntervalWindowSec = 300;
        /// <summary>
        /// Seconds between labelled time-axis points in full screen. The two constants below it
        /// give the step between axis points in normal mode and in full-screen mode.
        /// </summary>
        private const int FullTitleDurationSec = 30;
        private const int DefaultDurationSec = 1;
        private const int FullDurationSec = 10;
        /// <summary>
        /// Seconds between labels in normal mode. A phone held in portrait uses the wider spacing
        /// below so that the labels fit.
        /// </summary>
        private const int DefaultTitleDurationSec = 5;
        private const int PhoneProtraitTitleDurationSec = 10;
        /// <summary>
        /// OnDisplayManikinInfoAsync opens the manikin dialog only on every fifth tap of its
        /// command.
        /// </summary>
        private const int RequiredGestureTapCount = 5;
        private readonly IMvxMessenger mvxMessenger;
        private readonly IDatabaseService databaseService;
        private readonly IDialogService dialogService;
        private readonly IParsingService parsingService;
        private readonly IFileService fileService;
        private readonly ISessionsService sessionsService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly IEnvironmentConfigurationService configurationService;

        #region -- Private fields --

        /// <summary>
        /// Bounds of the recorded data on the chart time line. InitializeChartData sets them, and
        /// SynchronisationContextPropertyChanged and OnFullScreenTimeline use them to keep the
        /// visible window inside the data.
        /// </summary>
        private DateTime chartStartTime;
        private DateTime chartEndTime;
        private bool isFullScreenTimelineEnabled;
        private bool hasTitleUpdated;
        private bool hasSessionDeleted;
        private IAxisData timeAxisData;
        private ImprovementTip firstImprovementTip;
        private ImprovementTip secondImprovementTip;
        private MvxSubscriptionToken singInToken;
        /// <summary>
        /// Starting values for the chart masks and axis ranges. Bound views read them, and nothing
        /// in this class changes them except through the matching public setters.
        /// </summary>
        private float lowerCompressionsChartMaskRelativePercentagePosition = 70f;
        private float upperCompressionsChartMaskRelativePercentagePosition = 85f;
        private float minCompressionRateLimit = 90f;
        private float maxCompressionRateLimit = 130f;
        private float lowerCompressionRateChartMaskRelativePercentagePosition = 20f;
        private float upperCompressionRateChartMaskRelativePercentagePosition = 80f;
        private float maxVentilationLimit = 700f;
        private float minVentilationLimit;
        private float lowerVentilationsChartMaskRelativePercentagePosition = 50f;
        private float upperVentilationsChartMaskRelativePercentagePosition = 75f;
        private float minVentilationRateLimit;
        private float maxVentilationRateLimit = 100f;
        private float lowerVentilationRateChartMaskRelativePercentagePosition = 25f;
        private float upperVentilationRateChartMaskRelativePercentagePosition = 75f;
        /// <summary>
        /// Counts taps toward RequiredGestureTapCount. It returns to zero once the count is
        /// reached, even when no dialog follows.
        /// </summary>
        private int gestureTapCounter;
        private string backIitle;
        private MvxObservableCollection<SpinnerModel> exportTypesItemSource = new MvxObservableCollection<SpinnerModel>();
        private TraningSessionDataModel sessionResult;
        private float minCompressionLimit;
        /// <summary>
        /// Created once in the constructor and never replaced. Subscribe and Unsubscribe attach and
        /// detach the handler on this same instance, so swapping it would leave the handler on the
        /// old object.
        /// </summary>
        private FixedCanvasSynchronisationContext synchronisationContext;
        private List<IEvent> cprEvents;
        private List<ITransition> pauses;
        private IAxisData pausesAxisData;
        private IChartData compressionsChartData;
        private IAxisData handPositionAxisData;
        private IChartData compressionRateChartData;
        private IChartData ventilationsChartData;
        private IChartData ventilationRateChartData;
        /// <summary>
        /// Current width of the visible window in seconds. It is recomputed whenever full screen is
        /// toggled.
        /// </summary>
        private double intervalWindowSec;
        private TimeSpan otherPauseDuration;

        #endregion

        #region -- Internal events --

        /// <summary>
        /// Raised from ViewAppeared on Android and iOS and after each full-screen toggle, once the
        /// window has been set, so that subscribers can read the new SynchronisationContext state.
        /// </summary>
        public event EventHandler SynchronisationContexInitialized;

        #endregion

        public override string AnalyticsTitle => "Session Details View";

        /// <summary>
        /// Changing SessionResult.Title does not pass through the SessionResult setter, so
        /// OnRenameSessionAsync raises this name itself.
        /// </summary>
        public string SessionIitle => SessionResult.Title;

        public string BackIitle 
        {
            get => backIitle;
            private set
            {
                if (string.Equals(backIitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                backIitle = value;
                RaisePropertyChanged(nameof(BackIitle));
            }
        }

        public string ManikinType => SessionResult.DeviceInfo?.ManikinType;

        /// <summary>
        /// Most derived properties have no backing field and read SessionResult on demand. The
        /// setter therefore raises each of them by name, and any new derived property needs an
        /// entry here to refresh. Many getters dereference SessionResult without a null check.
        /// </summary>
        public TraningSessionDataModel SessionResult
        {
            get => sessionResult;
            private set
            {
                // Assigning the same session again raises nothing.
                if (Equals(sessionResult, value))
                {
                    return;
                }

                sessionResult = value;
                RaisePropertyChanged(nameof(SessionIitle));
                RaisePropertyChanged(nameof(ManikinType));
                RaisePropertyChanged(nameof(Protocol));
                RaisePropertyChanged(nameof(IsVentilationAvailable));
                RaisePropertyChanged(nameof(IsCompressionsAvailable));
                RaisePropertyChanged(nameof(IsChestCompressionFractionAvailable));
                RaisePropertyChanged(nameof(IsVentilationRateAvailable));
                RaisePropertyChanged(nameof(IsHPCPRProtocol));
                RaisePropertyChanged(nameof(MinCCFGoodScoreValue));
                RaisePropertyChanged(nameof(CprType));
                RaisePropertyChanged(nameof(IsLittleManikin));
                RaisePropertyChanged(nameof(UpperCompressionLimit));
                RaisePropertyChanged(nameof(LowerCompressionLimit));
                RaisePropertyChanged(nameof(MaxCompressionLimit));
                RaisePropertyChanged(nameof(UpperCompressionRateLimit));
                RaisePropertyChanged(nameof(LowerCompressionRateLimit));
                RaisePropertyChanged(nameof(UpperVentilationLimit));
                RaisePropertyChanged(nameof(LowerVentilationLimit));
                RaisePropertyChanged(nameof(UpperVentilationRateLimit));
                RaisePropertyChanged(nameof(LowerVentilationRateLimit));
                RaisePropertyChanged(nameof(SummaryStatisticCompression));
                RaisePropertyChanged(nameof(MeanDepthBarAvailable));
                RaisePropertyChanged(nameof(AverageCycle));
                RaisePropertyChanged(nameof(ChestCompressionFractionScore));
                RaisePropertyChanged(nameof(SummaryStatisticVentilation));
                RaisePropertyChanged(nameof(TotalNumberOfCompressions));
                RaisePropertyChanged(nameof(TotalNumberOfVentilations));
                RaisePropertyChanged(nameof(SummaryStatisticChestCompressionFraction));
                RaisePropertyChanged(nameof(LongestPauseDuration));
                RaisePropertyChanged(nameof(IsHandPositionEnabled));
                RaisePropertyChanged(nameof(IsAverageVolumeEnabled));
                RaisePropertyChanged(nameof(CompressionScore));
                RaisePropertyChanged(nameof(VentilationScore));
                RaisePropertyChanged(nameof(CCFScore));
                RaisePropertyChanged(nameof(DeviceInfo));
                RaisePropertyChanged(nameof(SessionResult));
            }
        }

        public ResuscitationProtocolType Protocol => SessionResult.Protocol;

        public CprType CprType => SessionResult.CprType;

        /// <summary>
        /// False when DeviceInfo is missing, since the null-conditional yields null and null never
        /// equals Little.
        /// </summary>
        public bool IsLittleManikin => SessionResult.DeviceInfo?.DeviceFirmwareType == DeviceFirmwareType.Little;
        
        public float UpperCompressionLimit => SessionResult.Limits.CompressionLimits.UpperLimit;

        public float LowerCompressionLimit => SessionResult.Limits.CompressionLimits.LowerLimit;

        /// <summary>
        /// Caps the chart maximum at 100: a MaxLimit of 120 gives 100, and a MaxLimit of 60 stays
        /// 60.
        /// </summary>
        public float MaxCompressionLimit => Math.Min(100f, SessionResult.Limits.CompressionLimits.MaxLimit);

        public float MinCompressionLimit
        {
            get => minCompressionLimit;
            set
            {
                if (minCompressionLimit == value)
                {
                    return;
                }

                minCompressionLimit = value;
                RaisePropertyChanged(nameof(MinCompressionLimit));
            }
        }
        
        /// <summary>
        /// Mask bounds are percentages of the chart height. The compression chart defaults to a
        /// band from 70 to 85.
        /// </summary>
        public float LowerCompressionsChartMaskRelativePercentagePosition
        {
            get => lowerCompressionsChartMaskRelativePercentagePosition;
            set
            {
                if (lowerCompressionsChartMaskRelativePercentagePosition == value)
                {
                    return;
                }

                lowerCompressionsChartMaskRelativePercentagePosition = value;
                RaisePropertyChanged(nameof(LowerCompressionsChartMaskRelativePercentagePosition));
            }
        }

        public float UpperCompressionsChartMaskRelativePercentagePosition
        {
            get => upperCompressionsChartMaskRelativePercentagePosition;
            set
            {
                if (upperCompressionsChartMaskRelativePercentagePosition == value)
                {
                    return;
                }

                upperCompressionsChartMaskRelativePercentagePosition = value;
                RaisePropertyChanged(nameof(UpperCompressionsChartMaskRelativePercentagePosition));
            }
        }

        public float UpperCompressionRateLimit => SessionResult.Limits.CompressionRateLimits.UpperLimit;

        public float LowerCompressionRateLimit => SessionResult.Limits.CompressionRateLimits.LowerLimit;

        public float MinCompressionRateLimit
        {
            get => minCompressionRateLimit;
            set
            {
                if (minCompressionRateLimit == value)
                {
                    return;
                }

                minCompressionRateLimit = value;
                RaisePropertyChanged(nameof(MinCompressionRateLimit));
            }
        }

        public float MaxCompressionRateLimit
        {
            get => maxCompressionRateLimit;
            set
            {
                if (maxCompressionRateLimit == value)
                {
                    return;
                }

                maxCompressionRateLimit = value;
                RaisePropertyChanged(nameof(MaxCompressionRateLimit));
            }
        }

        public float LowerCompressionRateChartMaskRelativePercentagePosition
        {
            get => lowerCompressionRateChartMaskRelativePercentagePosition;
            set
            {
                if (lowerCompressionRateChartMaskRelativePercentagePosition == value)
                {
                    return;
                }

                lowerCompressionRateChartMaskRelativePercentagePosition = value;
                RaisePropertyChanged(nameof(LowerCompressionRateChartMaskRelativePercentagePosition));
            }
        }

        public float UpperCompressionRateChartMaskRelativePercentagePosition
        {
            get => upperCompressionRateChartMaskRelativePercentagePosition;
            set
            {
                if (upperCompressionRateChartMaskRelativePercentagePosition == value)
                {
                    return;
                }

                upperCompressionRateChartMaskRelativePercentagePosition = value;
                RaisePropertyChanged(nameof(UpperCompressionRateChartMaskRelativePercentagePosition));
            }
        }

        #region -- Ventilation Fields --

        /// <summary>
        /// With hand position feedback the limit is shown as a number followed by the localized
        /// millilitre unit, for example an upper limit of 600 shows as 600 and that unit. Without
        /// it, a localized word is shown instead of a volume.
        /// </summary>
        public string UpperVentilationLimit => IsHandPositionEnabled
                ? $"{SessionResult.Limits.VentilationLimits.UpperLimit} {Resources.Ml}"
                : Resources.High;
        
        public string LowerVentilationLimit => IsHandPositionEnabled
                ? $"{SessionResult.Limits.VentilationLimits.LowerLimit} {Resources.Ml}"
                : Resources.Good;
        
        public float MaxVentilationLimit
        {
            get => maxVentilationLimit;
            set
            {
                if (maxVentilationLimit == value)
                {
                    return;
                }

                maxVentilationLimit = value;
                RaisePropertyChanged(nameof(MaxVentilationLimit));
            }
        }

        public float MinVentilationLimit
        {
            get => minVentilationLimit;
            set
            {
                if (minVentilationLimit == value)
                {
                    return;
                }

                minVentilationLimit = value;
                RaisePropertyChanged(nameof(MinVentilationLimit));
            }
        }

        public float LowerVentilationsChartMaskRelativePercentagePosition
        {
            get => lowerVentilationsChartMaskRelativePercentagePosition;
            set
            {
                if (lowerVentilationsChartMaskRelativePercentagePosition == value)
                {
                    return;
                }

                lowerVentilationsChartMaskRelativePercentagePosition = value;
                RaisePropertyChanged(nameof(LowerVentilationsChartMaskRelativePercentagePosition));
            }
        }

        public float UpperVentilationsChartMaskRelativePercentagePosition
        {
            get => upperVentilationsChartMaskRelativePercentagePosition;
            set
            {
                if (upperVentilationsChartMaskRelativePercentagePosition == value)
                {
                    return;
                }

                upperVentilationsChartMaskRelativePercentagePosition = value;
                RaisePropertyChanged(nameof(UpperVentilationsChartMaskRelativePercentagePosition));
            }
        }

        public float UpperVentilationRateLimit => SessionResult.Limits.VentilationRateLimits.UpperLimit;

        public float LowerVentilationRateLimit => SessionResult.Limits.VentilationRateLimits.LowerLimit;

        public float MinVentilationRateLimit
        {
            get => minVentilationRateLimit;
            set
            {
                if (minVentilationRateLimit == value)
                {
                    return;
                }

                minVentilationRateLimit = value;
                RaisePropertyChanged(nameof(MinVentilationRateLimit));
            }
        }

        public float MaxVentilationRateLimit
        {
            get => maxVentilationRateLimit;
            set
            {
                if (maxVentilationRateLimit == value)
                {
                    return;
                }

                maxVentilationRateLimit = value;
                RaisePropertyChanged(nameof(MaxVentilationRateLimit));
            }
        }

        public float LowerVentilationRateChartMaskRelativePercentagePosition
        {
            get => lowerVentilationRateChartMaskRelativePercentagePosition;
            set
            {
                if (lowerVentilationRateChartMaskRelativePercentagePosition == value)
                {
                    return;
                }

                lowerVentilationRateChartMaskRelativePercentagePosition = value;
                RaisePropertyChanged(nameof(LowerVentilationRateChartMaskRelativePercentagePosition));
            }
        }

        public float UpperVentilationRateChartMaskRelativePercentagePosition
        {
            get => upperVentilationRateChartMaskRelativePercentagePosition;
            set
            {
                if (upperVentilationRateChartMaskRelativePercentagePosition == value)
                {
                    return;
                }

                upperVentilationRateChartMaskRelativePercentagePosition = value;
                RaisePropertyChanged(nameof(UpperVentilationRateChartMaskRelativePercentagePosition));
            }
        }
        
        #endregion

        #region -- Statistic --

        /// <summary>
        /// These statistic properties return null, not throw, when SessionStatistic is missing.
        /// Views must handle that null.
        /// </summary>
        public SummaryStatisticCompressionModel SummaryStatisticCompression => SessionResult.SessionStatistic
            ?.SummaryStatisticCompression;

        public SummaryStatisticVentilationModel SummaryStatisticVentilation => SessionResult.SessionStatistic
            ?.SummaryStatisticVentilation;

        /// <summary>
        /// Falls back to zero when CprData or its compression statistics are missing. The
        /// ventilation count below does the same.
        /// </summary>
        public int TotalNumberOfCompressions => SessionResult.CprData?.GeneralCompressionStatistics
            ?.TotalNumberOfCompressions ?? default(int);

        public int TotalNumberOfVentilations => SessionResult.CprData?.GeneralVentilationStatistics
            ?.NumberOfVentilations ?? default(int);

        public SummaryStatisticChestCompressionFractionModel SummaryStatisticChestCompressionFraction => SessionResult
            .SessionStatistic?.SummaryStatisticChestCompressionFraction;

        /// <summary>
        /// Rounds the longest pause to whole seconds, with halves going up: 12.5 s shows as 13 s
        /// and 12.4 s as 12 s. A missing statistic gives zero.
        /// </summary>
        public TimeSpan LongestPauseDuration => TimeSpan.FromSeconds(Math.Round((SessionResult.SessionStatistic
            ?.SummaryStatisticChestCompressionFraction?.LongestPauseDuration ??
            TimeSpan.Zero).TotalSeconds, 0, MidpointRounding.AwayFromZero));

        #endregion
        
        #region -- Timeline Fields --

        public FixedCanvasSynchronisationContext SynchronisationContext
        {
            get => synchronisationContext;
            private set
            {
                if (Equals(synchronisationContext, value))
                {
                    return;
                }

                synchronisationContext = value;
                RaisePropertyChanged(nameof(SynchronisationContext));
            }
        }
        
        /// <summary>
        /// The list setters compare by Equals, so a new list object always notifies, even when its
        /// contents are the same.
        /// </summary>
        public List<IEvent> CprEvents
        {
            get => cprEvents;
            set
            {
                if (Equals(cprEvents, value))
                {
                    return;
                }

                cprEvents = value;
                RaisePropertyChanged(nameof(CprEvents));
            }
        }
        
        public List<ITransition> Pauses
        {
            get => pauses;
            set
            {
                if (Equals(pauses, value))
                {
                    return;
                }

                pauses = value;
                RaisePropertyChanged(nameof(Pauses));
            }
        }
        
        public IAxisData PausesAxisData
        {
            get => pausesAxisData;
            set
            {
                if (Equals(pausesAxisData, value))
                {
                    return;
                }
                
                pausesAxisData = value;
                RaisePropertyChanged(nameof(PausesAxisData));
            }
        }

        public IChartData CompressionsChartData
        {
            get => compressionsChartData;
            set
            {
                if (Equals(compressionsChartData, value))
                {
                    return;
                }

                compressionsChartData = value;
                RaisePropertyChanged(nameof(CompressionsChartData));
            }
        }

        public IAxisData HandPositionAxisData
        {
            get => handPositionAxisData;
            set
            {
                if (Equals(handPositionAxisData, value))
                {
                    return;
                }
                
                handPositionAxisData = value;
                RaisePropertyChanged(nameof(HandPositionAxisData));
            }
        }
        
        public IChartData CompressionRateChartData
        {
            get => compressionRateChartData;
            set
            {
                if (Equals(compressionRateChartData, value))
                {
                    return;
                }

                compressionRateChartData = value;
                RaisePropertyChanged(nameof(CompressionRateChartData));
            }
        }

        public IChartData VentilationsChartData
        {
            get => ventilationsChartData;
            set
            {
                if (Equals(ventilationsChartData, value))
                {
                    return;
                }

                ventilationsChartData = value;
                RaisePropertyChanged(nameof(VentilationsChartData));
            }
        }

        public IChartData VentilationRateChartData
        {
            get => ventilationRateChartData;
            set
            {
                if (Equals(ventilationRateChartData, value))
                {
                    return;
                }

                ventilationRateChartData = value;
                RaisePropertyChanged(nameof(VentilationRateChartData));
            }
        }

        /// <summary>
        /// InitializeTimeAxisData assigns a fresh AxisData each time, so SetProperty sees a new
        /// reference and notifies the view.
        /// </summary>
        public IAxisData TimeAxisData { get => timeAxisData; set => SetProperty(ref timeAxisData, value); }
        
        /// <summary>
        /// Window width used by ScrollTimeline, by the clamp handler and by OnFullScreenTimeline.
        /// It is zero for sessions shorter than one second.
        /// </summary>
        public double IntervalWindowSec
        {
            get => intervalWindowSec;
            set
            {
                if (intervalWindowSec == value)
                {
                    return;
                }

                intervalWindowSec = value;
                RaisePropertyChanged(nameof(IntervalWindowSec));
            }
        }

        #endregion

        /// <summary>
        /// Ventilation data counts for the ventilation-only, CPR and HPCPR protocols. The two
        /// properties below use compression-only, CPR and HPCPR instead.
        /// </summary>
        public bool IsVentilationAvailable => Protocol == ResuscitationProtocolType.Ventilations
            || Protocol == ResuscitationProtocolType.CPR || Protocol == ResuscitationProtocolType.HPCPR;
        
        public bool IsCompressionsAvailable => Protocol == ResuscitationProtocolType.Compressions
            || Protocol == ResuscitationProtocolType.CPR || Protocol == ResuscitationProtocolType.HPCPR;

        public bool IsChestCompressionFractionAvailable => Protocol == ResuscitationProtocolType.Compressions
            || Protocol == ResuscitationProtocolType.CPR || Protocol == ResuscitationProtocolType.HPCPR;

        /// <summary>
        /// Pauses appear only when both the debug switch and the shock feature flag are on.
        /// </summary>
        public bool IsPausesVisible => IsDebug && runtimeValuesService.FeatureFlags.IsShockEnabled;

        /// <summary>
        /// Only the plain CPR protocol shows the ventilation rate, not HPCPR.
        /// </summary>
        public bool IsVentilationRateAvailable => Protocol == ResuscitationProtocolType.CPR;

        /// <summary>
        /// The shock feature flag turns this on whatever the recorded protocol is. That also
        /// changes MinCCFGoodScoreValue.
        /// </summary>
        public bool IsHPCPRProtocol => Protocol == ResuscitationProtocolType.HPCPR || runtimeValuesService.FeatureFlags.IsShockEnabled;

        /// <summary>
        /// When true, ScrollTimeline and SynchronisationContextPropertyChanged return at once, so
        /// the full-screen window is neither panned nor clamped.
        /// </summary>
        public bool IsFullScreenTimelineEnabled
        {
            get => isFullScreenTimelineEnabled;
            set
            {
                if (isFullScreenTimelineEnabled == value)
                {
                    return;
                }

                SetProperty(ref isFullScreenTimelineEnabled, value);
            }
        }

        /// <summary>
        /// Needs both the hardware capability and the feedback setting of the session.
        /// UpperVentilationLimit, LowerVentilationLimit and IsAverageVolumeEnabled all depend on
        /// it.
        /// </summary>
        public bool IsHandPositionEnabled => SessionResult.IsHandPositionAvailable &&
                                             SessionResult.HasHandPositionFeedbackTurnOn;

        /// <summary>
        /// A missing DeviceInfo counts as not Little, so the average volume is shown whenever hand
        /// position is enabled.
        /// </summary>
        public bool IsAverageVolumeEnabled => IsHandPositionEnabled &&
                                              SessionResult?.DeviceInfo?.DeviceFirmwareType !=
                                              DeviceFirmwareType.Little;

        /// <summary>
        /// Lifted nullable comparison: it is false when either side is null. With a rate of 110 and
        /// a good-release minimum of 100 it is true.
        /// </summary>
        public bool MeanDepthBarAvailable => SummaryStatisticCompression?.CompressionRate >
                SummaryStatisticCompression?.CompressionRateLimits?.MinimumValueForGoodRelease;

        /// <summary>
        /// Produces text such as 30 : 2. A missing statistic leaves that side empty while the colon
        /// stays.
        /// </summary>
        public string AverageCycle => $"{SummaryStatisticCompression?.AverageNumberOfCompressionsPerCycle} : " +
                                      $"{SummaryStatisticVentilation?.AverageNumberOfVentilationsPerCycle}";        
        
        public int CompressionScore => SessionResult.Score?.CompressionScore ?? 0;
        
        public int VentilationScore => SessionResult.Score?.VentilationScore ?? 0;

        /// <summary>
        /// Comes from the chest compression fraction statistic. ChestCompressionFractionScore below
        /// reads the compression statistic instead, so the two can differ.
        /// </summary>
        public int CCFScore => SessionResult.SessionStatistic?.SummaryStatisticChestCompressionFraction
            ?.CompressionFractionPercent ?? 0;
        
        public int ChestCompressionFractionScore => SummaryStatisticCompression?.CompressionPercent ?? 0;

        /// <summary>
        /// Either the stored user setting or the configured subscription version makes the user
        /// pro. This decides whether CSV export is offered.
        /// </summary>
        public bool IsProUser => SettingService.IsProUser || configurationService.Configuration.SubscriptionVersion.IsProVersion();

        public bool IsLearnerUser => SettingService.IsLearnerUser;

        private bool isBackToRootFuncAvailable;
        public bool IsBackToRootFuncAvailable
        {
            get => isBackToRootFuncAvailable;
            set
            {
                if (isBackToRootFuncAvailable == value)
                {
                    return;
                }
                
                isBackToRootFuncAvailable = value;
                RaisePropertyChanged(nameof(IsBackToRootFuncAvailable));
            }
        }
        
        /// <summary>
        /// The getter returns null, so the Equals guard stops only a null selection. Every non-null
        /// choice starts an export. Raising the change afterwards makes bound views read null
        /// again, so the same type can be picked twice.
        /// </summary>
        public SpinnerModel SelectedExportType
        {
            get => null;
            set
            {
                if (Equals(SelectedExportType, value))
                {
                    return;
                }
                // EnumValue must hold a FileType. The items built in Initialize store one.
                var exportType = (FileType)value.EnumValue;
                // Forget starts the export without awaiting it, so the setter returns before the
                // file is written.
                ExportTableAsync(exportType).Forget();
                RaisePropertyChanged(nameof(SelectedExportType));
            }
        }

        public ImprovementTip FirstImprovementTip
        {
            get => firstImprovementTip;
            set
            {
                if (Equals(firstImprovementTip, value))
                {
                    return;
                }

                SetProperty(ref firstImprovementTip, value);
            }
        }

        public ImprovementTip SecondImprovementTip
        {
            get => secondImprovementTip;
            set
            {
                if (Equals(secondImprovementTip, value))
                {
                    return;
                }

                SetProperty(ref secondImprovementTip, value);
            }
        }

        public MvxObservableCollection<SpinnerModel> ExportTypesItemSource
        {
            get => exportTypesItemSource;
            set
            {
                if (Equals(exportTypesItemSource, value))
                {
                    return;
                }

                exportTypesItemSource = value;
                RaisePropertyChanged(nameof(ExportTypesItemSource));
            }
        }
        
        #region -- Commands --

        public IMvxCommand TryAgainCommand { get; }

        public IMvxCommand RemoveResultCommand { get; }

        public IMvxCommand FullScreenTimelineCommand { get; }

        public IMvxCommand ShowNotAvailableDialogCommand { get; }

        public IMvxCommand RenameSessionCommand { get; }

        public IMvxCommand ExportPdfFileCommand { get; }

        public IMvxCommand ExitCommand { get; }
        
        #endregion

        /// <summary>
        /// With HPCPR in effect, a single-rescuer target gives 70 and any other target gives 80.
        /// Without HPCPR the value is 0.
        /// </summary>
        public int MinCCFGoodScoreValue
        {
            get
            {
                if (IsHPCPRProtocol)
                {
                    if (SessionResult.ChestCompressionTarget == ChestCompressionTargetType.SingleRescuer)
                    {
                        return 70;
                    }
                    return 80;
                }

                return 0;
            }
        }

        public bool IsSessionRunning => runtimeValuesService.IsSessionStarted;

        public SkillReporter.Core.Models.DeviceInfo DeviceInfo => SessionResult?.DeviceInfo;

        /// <summary>
        /// Set once in Initialize from the chest compression fraction statistic.
        /// </summary>
        public TimeSpan OtherPauseDuration
        {
            get => otherPauseDuration;
            private set
            {
                if (TimeSpan.Equals(otherPauseDuration, value))
                    return;

                otherPauseDuration = value;
                RaisePropertyChanged(nameof(OtherPauseDuration));
            }
        }

        /// <summary>
        /// The services are stored before anything else. Synchronous handlers use MvxCommand and
        /// awaited handlers use MvxAsyncCommand.
        /// </summary>
        public SessionDetailsViewModel(
            IMvxMessenger mvxMessenger,
            IDatabaseService databaseService,
            IDialogService dialogService,
            IParsingService parsingService, 
            IFileService fileService,
            ISessionsService sessionsService, 
            IRuntimeValuesService runtimeValuesService,
            IEnvironmentConfigurationService configurationService)

        {
            this.configurationService = configurationService;
            this.mvxMessenger = mvxMessenger;
            this.databaseService = databaseService;
            this.dialogService = dialogService;
            this.parsingService = parsingService;
            this.fileService = fileService;
            this.sessionsService = sessionsService;
            this.runtimeValuesService = runtimeValuesService;

            // Must exist before Subscribe attaches its handler and before InitializeChartData
            // calls Set on it.
            SynchronisationContext = new FixedCanvasSynchronisationContext();

            TryAgainCommand = new MvxCommand(OnTryAgain);
            RemoveResultCommand = new MvxAsyncCommand(OnRemoveResultAsync);
            FullScreenTimelineCommand = new MvxCommand(OnFullScreenTimeline);
            RenameSessionCommand = new MvxAsyncCommand(OnRenameSessionAsync);
            ShowNotAvailableDialogCommand = new MvxAsyncCommand(OnShowNotAvailableDialogAsync);
            ExportPdfFileCommand = new MvxAsyncCommand(OnExportPdfFileAsync);
            DisplayManikinInfoCommand = new MvxAsyncCommand(OnDisplayManikinInfoAsync);
            ExitCommand = new MvxAsyncCommand(OnExitAsync);
        }

        /// <summary>
        /// MvvmCross calls this with the navigation parameter before Initialize. Initialize and
        /// every derived getter read the SessionResult assigned here.
        /// </summary>
        public override void Prepare(SessionDetailsParameter parameter)
        {
            SessionResult = parameter.SessionResult;
            BackIitle = parameter.NavigatedFromTitle;
            // Return-to-root is offered only to non-learner users, only while no session is
            // running, and only when the caller allows it.
            IsBackToRootFuncAvailable = !SettingService.IsLearnerUser && !IsSessionRunning && parameter.IsBackToRootFuncAvailable;
            // Adjusts the rate limits in place on the statistic object before any view reads them.
            TryChangeCompressionRateLimits();
        }
        
        /// <summary>
        /// The order matters here. The interval window must be known before InitializeChartData
        /// sets the first visible range, and CprEvents must exist before the pauses are computed
        /// from it.
        /// </summary>
        public override Task Initialize()
        {
            InitializeImprovementTips();

            InitializeIntervalWindowSec();

            // Debug builds offer every FileType. Otherwise CSV is added first for pro users, and
            // PDF is offered to everyone.
            if (IsDebug)
            {
                ExportTypesItemSource.AddRange(EnumHelper.GetValues<FileType>()
                    .Select(i => new SpinnerModel(i.ToResources(), i, true, false)));
            }
            else
            {
                if (IsProUser)
                {
                    ExportTypesItemSource.Add(new SpinnerModel(FileType.Csv.ToResources(), FileType.Csv, true, false));
                }

                ExportTypesItemSource.Add(new SpinnerModel(FileType.Pdf.ToResources(), FileType.Pdf, true, false));
            }

            // Merges compression, ventilation, inactivity and shock data into one event list
            // through a shared DataIngestion instance.
            CprEvents = SingletonWithInterface<DataIngestion, IDataIngestion>.Default.GetListOfEventsFromCprEvents(SessionResult.CompressionData,
                SessionResult.VentilationData, SessionResult.InactivityData, SessionResult.ShockData).ToList();
            // Pauses are sorted by their start timestamp so that they appear in time order.
            Pauses = SingletonWithInterface<SessionCalculations, ICalculations>.Default.GetAllPauses(CprEvents, true)
                .OrderBy(i => i.StartTransitionTimeStamp).ToList();
            // Other pauses are the total pause time minus the peri-shock and ventilation pauses.
            // For 40 s total, 10 s peri-shock and 12 s ventilation, this gives 18 s.
            // It is zero when SummaryStatisticChestCompressionFraction is missing.
            OtherPauseDuration = SummaryStatisticChestCompressionFraction == null ? TimeSpan.Zero : SummaryStatisticChestCompressionFraction.PauseDuration
                - SummaryStatisticChestCompressionFraction.PeriShockPauseDuration
                - SummaryStatisticChestCompressionFraction.VentilationPauseDuration;
            // Runs last because it reads IntervalWindowSec, which is set above.
            InitializeChartData();

            return base.Initialize();
        }        
        /// <summary>
        /// Other platforms do not get the event here. They receive it only after a full-screen
        /// toggle.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android || Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
            {
                SynchronisationContexInitialized?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Converts a horizontal drag into a time shift. Dragging left, with a negative x, moves
        /// forward, and a drag of four view widths spans one window. With x = -200, width = 100, a
        /// 30 s window and a previous pan of 0, the shift is 15 s. The centre then moves by 15 s,
        /// and currentPanPosition comes back as 15.
        /// </summary>
        public void ScrollTimeline(double x, double width, ref double currentPanPosition)
        {
            if (IsFullScreenTimelineEnabled)
            {
                return;
            }

            var scrolledTime = -x / (width * 4) * IntervalWindowSec;
            // The ref value becomes the new scrolled time minus the value passed in, and the
            // centre moves by that amount.
            currentPanPosition = scrolledTime - currentPanPosition;
            SynchronisationContext.Set(SynchronisationContext.CenterTime + TimeSpan.FromSeconds(currentPanPosition), TimeSpan.FromSeconds(IntervalWindowSec));
        }
        
        /// <summary>
        /// The title is passed back only after a rename; otherwise it is an empty string.
        /// TrySetResult leaves the source alone if OnExitAsync has already cancelled it.
        /// </summary>
        protected override async Task OnGoBackAsync()
        {
            var title = hasTitleUpdated ? SessionResult.Title : string.Empty;
            CloseCompletionSource.TrySetResult(new SessionDetailsResult(hasSessionDeleted, title));
            await base.OnGoBackAsync();
        }

        /// <summary>
        /// Returns to the immediate-start training screen or to the automatic one, following the
        /// user's session start setting.
        /// </summary>
        private void OnTryAgain()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Try again button", EventType.Display);
            var viewModeToTarget = SettingService.SessionStartType == SessionStartType.Immediately ? typeof(TrainingViewModel) : typeof(AutoTrainingViewModel);
            NavigationService.CloseToView(viewModeToTarget);
        }

        /// <summary>
        /// These handlers stay attached while the view is subscribed. Unsubscribe detaches them in
        /// reverse order.
        /// </summary>
        protected override void Subscribe()
        {
            base.Subscribe();
            SynchronisationContext.PropertyChanged += SynchronisationContextPropertyChanged;
            CrossDeviceOrientation.Current.OrientationChanged += OnOrientationChanged;
        }

        protected override void Unsubscribe()
        {
            CrossDeviceOrientation.Current.OrientationChanged -= OnOrientationChanged;
            SynchronisationContext.PropertyChanged -= SynchronisationContextPropertyChanged;
            // The token is disposed and cleared only when one exists, so a second Unsubscribe does
            // nothing extra.
            if (singInToken != null)
            {
                singInToken.Dispose();
                singInToken = null;
            }

            base.Unsubscribe();
        }
        
        /// <summary>
        /// Keeps a panned window inside the recorded data. If From falls before chartStartTime, the
        /// window snaps to the first IntervalWindowSec seconds. For a start of 10:00:00 and a 30 s
        /// window, a From of 09:59:50 becomes 10:00:00 to 10:00:30. If To passes chartEndTime, the
        /// window snaps to the last IntervalWindowSec seconds.
        /// </summary>
        private void SynchronisationContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsFullScreenTimelineEnabled)
            {
                return;
            }

            if (e.PropertyName == nameof(SynchronisationContext.From))
            {
                if (SynchronisationContext.From < chartStartTime)
                {
                    SynchronisationContext.Set(chartStartTime, chartStartTime + TimeSpan.FromSeconds(IntervalWindowSec));
                    // Returning here skips the To check for this same notification. If Set raises
                    // further PropertyChanged events, this handler runs again on the corrected
                    // values.
                    return;
                }
            }

            if (e.PropertyName == nameof(SynchronisationContext.To))
            {
                if (SynchronisationContext.To > chartEndTime)
                {
                    SynchronisationContext.Set(chartEndTime - TimeSpan.FromSeconds(IntervalWindowSec), chartEndTime);
                }
            }
        }

        private Task OnExportPdfFileAsync() => ExportTableAsync(FileType.Pdf);

        /// <summary>
        /// Marks the session finished and cancels the completion source instead of giving a result,
        /// so the caller sees no SessionDetailsResult. Then it closes back to the root view.
        /// </summary>
        private Task OnExitAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Exit", EventType.Display);
            runtimeValuesService.IsSessionFinished = true;
            CloseCompletionSource?.TrySetCanceled();
            return NavigationService.CloseToRoot();
        }
        
        /// <summary>
        /// Nothing happens unless the user confirms the removal dialog.
        /// </summary>
        private async Task OnRemoveResultAsync()
        {
            var isOkay = await dialogService.ShowRemovingAsync(Resources.DialogView_Delete_Session_Title,
            Resources.DialogView_Delete_Session_Message);

            if (!isOkay)
            {
                return;
            }

            AnalyticProvider.TrackEvent("SessionDetailsView", InteractionType.Click, "Remove Result Button", EventType.Display);
            // OnGoBackAsync copies this flag into the result, so it is set before going back.
            hasSessionDeleted = true;
            await databaseService.DeleteAsync(SessionResult.Id);
            await GoBack.ExecuteAsync();
            // The removal message is published only after the database delete and the navigation
            // have completed. It carries the Id of the deleted session.
            mvxMessenger.Publish(new RemoveTraningSessionDataMessage(this, SessionResult.Id));
        }

        private async Task OnRenameSessionAsync()
        {
            AnalyticProvider.TrackEvent("SessionDetailsView", InteractionType.Click, "Rename Button", EventType.Display);

            // Learner users cannot rename, although the click is still tracked.
            if (SettingService.IsLearnerUser)
            {
                return;
            }
            

            var title = await dialogService.ShowEntryAsync(Resources.ResultDetailsView_Rename_Session_Result, string.Empty,
                SessionResult.Title, Resources.Title, AlertObjectViewType.RenameSession);

            // A null title means the dialog was dismissed. An empty string is not null, so it
            // would be saved as the title.
            if (title == null)
            {
                return;
            }

            hasTitleUpdated = true;
            // The model's title is updated and the bound title refreshed before the session is
            // written to the database.
            SessionResult.Title = title;
            await RaisePropertyChanged(nameof(SessionIitle));
            await databaseService.UpdateAsync(SessionResult);
            AnalyticProvider.TrackEvent("SessionDetailsView", InteractionType.Click, "Rename Result Clicked", EventType.Display);
        }

        private Task OnShowNotAvailableDialogAsync() => dialogService.ShowToastAsync(Resources.FunctionNotAvailable_UseResusci);

        /// <summary>
        /// A null type does nothing. A type without a case in the switch leaves the path empty, so
        /// no prompt appears.
        /// </summary>
        private async Task ExportTableAsync(FileType? exportType)
        {
            if (exportType != null)
            {
                AnalyticProvider.TrackEvent("SessionDetailsView", InteractionType.Click,
                    $"{exportType} Export Type Clicked", EventType.Display);
            
                var filePath = string.Empty;
                switch (exportType)
                {
                    case FileType.Pdf:
                        filePath = await parsingService.ToPdfAsync(SessionResult);
                        break;
                    case FileType.Xml:
                        filePath = await parsingService.ToXmlAsync(SessionResult);
                        break;
                    case FileType.Xlsx:
                    {
                        // Spreadsheet and CSV exporters take an array of sessions, so the one
                        // session is wrapped in a single-element array.
                        filePath = await parsingService.ToXlsxAsync(new[] { SessionResult });
                        break;
                    }
                    case FileType.Ssj:
                        {
                            filePath = await parsingService.ToSsjAsync(SessionResult);
                            break;
                        }
                    case FileType.Csv:
                        filePath = await parsingService.ToCsvAsync(new[] { SessionResult });
                        break;
                }

                // The success prompt appears only when the exporter returns a path that is not
                // blank. A Negative answer, which follows the Locate_File choice, opens the
                // exported file.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    var result = await dialogService.ShowPromptAsync(Resources.DialogView_Successfully_Exported_Title,
                        Resources.DialogView_Successfully_Exported_Message, Resources.Okay, Resources.Locate_File);

                    if (result == ResultAlertType.Negative)
                    {
                        if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            // On iOS the file is opened only after a half-second wait following
                            // the prompt.
                            await Task.Delay(500);
                        }

                        await fileService.OpenFileAsync(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// TryChangeCompressionRateLimits rebuilds the rate limits when the measured rate exceeds
        /// MaxLimit, making the rate the new maximum, LowerLimit a third of it, and UpperLimit two
        /// thirds. A rate of 150 gives limits of 150, 50 and 100. Missing limits skip it.
        /// </summary>
        private void TryChangeCompressionRateLimits()
        {
            // The negated less-or-equal test leaves equal values alone: a rate of 130 with a
            // MaxLimit of 130 changes nothing.
            if (SummaryStatisticCompression != null
                && SummaryStatisticCompression.CompressionRateLimits != null
                && !(SummaryStatisticCompression?.CompressionRate <=
                SummaryStatisticCompression?.CompressionRateLimits?.MaxLimit))
            {
                var compressionRate = SummaryStatisticCompression.CompressionRate;
                SummaryStatisticCompression.CompressionRateLimits.MaxLimit = compressionRate;
                SummaryStatisticCompression.CompressionRateLimits.LowerLimit = compressionRate / 3;
                // The upper limit is the rate minus the lower limit, so the two always add up to
                // the rate.
                SummaryStatisticCompression.CompressionRateLimits.UpperLimit = compressionRate -
                    SummaryStatisticCompression.CompressionRateLimits.LowerLimit;
            }
        }
        
        /// <summary>
        /// Toggles full screen, then recomputes the window width and the axis for the new mode
        /// before moving the window.
        /// </summary>
        private void OnFullScreenTimeline()
        {
            const string viewTitle = "SessionDetailsView";
            AnalyticProvider.TrackEvent(viewTitle, InteractionType.Click, "Full Screen Button", EventType.Display);
            IsFullScreenTimelineEnabled = !IsFullScreenTimelineEnabled;
            
            InitializeIntervalWindowSec();
            InitializeTimeAxisData();
            if (IsFullScreenTimelineEnabled)
            {
                // The rounded length here can exceed the truncated window. For a visual duration
                // of 200.6 s, the window is 200 while the rounded length is 201, so the window
                // branch shows start to start plus 200 s.
                var sessionTotalSeconds = TimeSpan.FromSeconds(Math.Round(SessionResult.VisualDuration.TotalSeconds, 0));
                if (sessionTotalSeconds > TimeSpan.FromSeconds(IntervalWindowSec))
                {
                    SynchronisationContext.Set(chartStartTime, chartStartTime + TimeSpan.FromSeconds(IntervalWindowSec));
                }
                else
                {
                    SynchronisationContext.Set(chartStartTime, chartStartTime + sessionTotalSeconds);
                }
            }
            else
            {
                // Leaving full screen keeps the current centre and rebuilds the window around it.
                // A centre of 10:01:00 with a 30 s window gives 10:00:45 to 10:01:15, and the
                // clamp handler can then correct it again.
                SynchronisationContext.Set(SynchronisationContext.CenterTime - TimeSpan.FromSeconds(IntervalWindowSec / 2.0), SynchronisationContext.CenterTime + TimeSpan.FromSeconds(IntervalWindowSec / 2.0));
            }

            SynchronisationContexInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Truncates the visual duration to whole seconds and caps it at 300 in full screen or at
        /// 30 otherwise. A 45.9 s session gives 30 normally and 45 in full screen.
        /// </summary>
        private void InitializeIntervalWindowSec()
        {
            var sessionTotalSeconds = (int)SessionResult.VisualDuration.TotalSeconds;
            IntervalWindowSec = IsFullScreenTimelineEnabled
                                    ? sessionTotalSeconds > FullIntervalWindowSec
                                          ? FullIntervalWindowSec
                                          : sessionTotalSeconds
                                    : sessionTotalSeconds > DefaultIntervalWindowSec
                                        ? DefaultIntervalWindowSec
                                        : sessionTotalSeconds;
        }

        /// <summary>
        /// Copies the chart series from the session, then derives the time bounds from the earliest
        /// charted item. CompressionsChartData and its Points must not be null here.
        /// </summary>
        private void InitializeChartData()
        {
            PausesAxisData = SessionResult.PausesAxisData;
            CompressionsChartData = SessionResult.CompressionsChartDataToDraw;
            HandPositionAxisData = SessionResult.HandPositionAxisData;
            CompressionRateChartData = SessionResult.CompressionRateChartData;
            VentilationsChartData = SessionResult.VentilationsChartData;
            VentilationRateChartData = SessionResult.VentilationRateChartData;

            // Computed before the shock points below are added. Those points use this value as
            // their origin, so they do not affect it.
            chartStartTime = GetFirstEventStartTimeOnChart();
            
            // A session with shocks but no compression points gets one point of value 1.0 at each
            // shock. Each point sits at chartStartTime plus the shock's StartTime in milliseconds.
            if (!CompressionsChartData.Points.Any() && SessionResult.ShockData.Any())
            {
                foreach (var shockEvent in SessionResult.ShockData)
                {
                    CompressionsChartData.Points.Add(new ChartPoint(chartStartTime.AddMilliseconds(shockEvent.StartTime), 1.0));
                }
            }
            
            // Uses Duration, not VisualDuration, rounded half to even by Math.Round's default.
            // 95.5 s gives 96 s and 94.5 s gives 94 s.
            chartEndTime = chartStartTime + TimeSpan.FromSeconds(Math.Round(SessionResult.Duration.TotalSeconds, 0));

            // The first visible window starts at the earliest event and is IntervalWindowSec
            // seconds wide.
            SynchronisationContext.Set(chartStartTime, chartStartTime + TimeSpan.FromSeconds(IntervalWindowSec));
            InitializeTimeAxisData();
        }

        /// <summary>
        /// Rebuilds the axis from scratch. It places a point every 1 s, or every 10 s in full
        /// screen, from zero up to and including the truncated visual duration. Labels appear every
        /// 5 s, every 10 s on a phone in portrait, or every 30 s in full screen.
        /// </summary>
        private void InitializeTimeAxisData()
        {
            TimeAxisData = new AxisData();
            var defaultTitleDuration = Device.Idiom == TargetIdiom.Phone && CrossDeviceOrientation.Current.CurrentOrientation == DeviceOrientations.Portrait 
                                                            ? PhoneProtraitTitleDurationSec 
                                                            : DefaultTitleDurationSec;
            var sessionTotalSeconds = (int)SessionResult.VisualDuration.TotalSeconds;
            var pointDuration = IsFullScreenTimelineEnabled ? FullDurationSec : DefaultDurationSec;

            for (var totalSeconds = 0; totalSeconds <= sessionTotalSeconds; totalSeconds += pointDuration)
            {
                var timeSpan = TimeSpan.FromSeconds(totalSeconds);
                var timePointModel = new TimePointModel(chartStartTime + timeSpan);
                var titleDuration = IsFullScreenTimelineEnabled ? FullTitleDurationSec : defaultTitleDuration;

                if (totalSeconds == 0)
                {
                    timePointModel.IsFirstWithTitle = true;
                }

                // A labelled point is marked last only when no further point fits. For a 10 s
                // session in normal mode, the point at 10 is last because 10 + 1 exceeds 10. For a
                // 12 s session, no labelled point is marked last, since 12 is not a multiple of 5.
                if (totalSeconds % titleDuration == 0)
                {
                    if ((totalSeconds + pointDuration) > sessionTotalSeconds)
                    {
                        timePointModel.IsLastWithTitle = true;
                    }

                    timePointModel.IsContainsTitle = true;
                    // Sessions under an hour show minutes and seconds; longer ones add hours.
                    timePointModel.Title = timeSpan.TotalHours < 1
                        ? timeSpan.ToString(@"mm\:ss")
                        : timeSpan.ToString(@"hh\:mm\:ss");
                }

                TimeAxisData.Points.Add(timePointModel);
            }
        }

		/// <summary>
		/// Finds the earliest time among the first value of the first non-empty compression path,
		/// the first ventilation point and the first pause area. A missing source or an item of the
		/// wrong type counts as absent.
		/// </summary>
		private DateTime GetFirstEventStartTimeOnChart()
        { 
			var compressionStartTime = new DateTime();
			var ventilationStartTime = new DateTime();
			var pauseStartTime = new DateTime();
			CompressionPointModel chartCompressionPoint = null;
		    VentilationPointModel chartVentilationPoint = null;
		    PauseAreaModel chartPauseArea = null;

			if (CompressionsChartData != null)
			{
				chartCompressionPoint = CompressionsChartData.Paths
    				.FirstOrDefault(p => p.Count > 0)?.Values
    				.FirstOrDefault() as CompressionPointModel;
			}
		        		
			if (VentilationsChartData != null)
			{
				chartVentilationPoint = VentilationsChartData.Points.FirstOrDefault() as VentilationPointModel;
			}

			if (PausesAxisData != null)
            { 
				chartPauseArea = PausesAxisData.Areas?.FirstOrDefault() as PauseAreaModel;
			}

		    if (chartCompressionPoint != null)
		    {
		        compressionStartTime = chartCompressionPoint.Position;
		    }

		    if (chartVentilationPoint != null)
		    {
		        ventilationStartTime = chartVentilationPoint.Position;
		    }

		    if (chartPauseArea != null)
		    {
		        pauseStartTime = chartPauseArea.From;
		    }

			// An earliest time counts only when it is not default(DateTime). When compression and
			// ventilation are both present, the earlier of them is chosen here and pause is
			// compared on the last line. Otherwise whichever one is present is used, and the
			// result stays default when both are missing.
			var startTime =  compressionStartTime != default(DateTime) && 
                             ventilationStartTime != default(DateTime)
                    ? compressionStartTime < ventilationStartTime
                        ? compressionStartTime
                        : ventilationStartTime
                    : compressionStartTime != default(DateTime)
                        ? compressionStartTime
                        : ventilationStartTime;

			// The pause time wins only when it is set and earlier than the compression or
			// ventilation time. With compression at 10:00:05, ventilation at 10:00:08 and a pause
			// at 10:00:02, the result is 10:00:02.
			return pauseStartTime == default(DateTime) || startTime < pauseStartTime ? startTime : pauseStartTime;
        }

        /// <summary>
        /// Tips are generated only when the session has none and are then stored on it. With fewer
        /// than two tips, the remaining tip properties are null.
        /// </summary>
        private void InitializeImprovementTips()
        {
            if (SessionResult.Tips == null)
            {
                SessionResult.Tips = sessionsService.GetTipForImprovement(SessionResult);
            }

            FirstImprovementTip = SessionResult.Tips?.ElementAtOrDefault(0);
            SecondImprovementTip = SessionResult.Tips?.ElementAtOrDefault(1);
        }

        public IMvxCommand DisplayManikinInfoCommand { get; }

        /// <summary>
        /// The first four taps only count. The fifth resets the counter and, when device info
        /// exists, opens the dialog.
        /// </summary>
        private Task OnDisplayManikinInfoAsync()
        {
            gestureTapCounter++;
            if (gestureTapCounter < RequiredGestureTapCount)
            {
                return Task.CompletedTask;
            }

            gestureTapCounter = 0;

            if (DeviceInfo == null)
            {
                return Task.CompletedTask;
            }

            // Builds markup with bold headings and line breaks. The firmware sections are added
            // only when their version text is not empty.
            var manikinInfoSb = new StringBuilder();

            manikinInfoSb.AppendLine($"<b>{Resources.ManikinInfo_Type}</b>");
            manikinInfoSb.AppendLine(DeviceInfo.ManikinType.ToString());
            manikinInfoSb.AppendLine("<br>");

            manikinInfoSb.AppendLine($"<b>{Resources.ManikinInfo_SerialNumber}</b>");
            manikinInfoSb.AppendLine(DeviceInfo.SerialNumber);
            manikinInfoSb.AppendLine("<br>");

            if (!String.IsNullOrEmpty(DeviceInfo.FirmwareMainVersion))
            {
                manikinInfoSb.AppendLine($"<b>{Resources.ManikinInfo_MainFirmware}</b>");
                manikinInfoSb.AppendLine(DeviceInfo.FirmwareMainVersion);
                manikinInfoSb.AppendLine("<br>");
            }

            if (!String.IsNullOrEmpty(DeviceInfo.FirmwareBleVersion))
            {
                manikinInfoSb.AppendLine($"<b>{Resources.ManikinInfo_BLEFirmware}</b>");
                manikinInfoSb.AppendLine(DeviceInfo.FirmwareBleVersion);
                manikinInfoSb.AppendLine("<br>");
            }

            return dialogService.ShowComfirmAsync(Resources.ManikinsView_Manikin_Info, manikinInfoSb.ToString(),
                Resources.Okay, AlertObjectViewType.Manikin);
        }

        /// <summary>
        /// Portrait phones use a different label spacing, so a rotation rebuilds the time axis.
        /// </summary>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            InitializeTimeAxisData();
        }
    }
}
