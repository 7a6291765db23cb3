/*
 * Drives one manikin's item during a CPR training session. It sets the protocol, guideline and
 * limits on the manikin and creates a TraningSessionDataModel. It then turns the compression,
 * ventilation, inactivity and AED callbacks of the base class into chart points, paths, pause
 * areas and recorded event models. StartSessionAsync must run first: the event overrides return
 * early until SessionData exists, and chart updates also wait while SessionStartTime is still
 * default. Event times become milliseconds since SessionStartTime through
 * GetCurrentTimeFromSessionStartTime, often back-dated by the event's duration, and a 25 fps timer
 * slides a shared 30-second chart window. Flags such as switchToNextCompressionPath,
 * switchToNextVentilation and isInactivityStarted, the ventilation wave buffer and
 * CurrentInactivityStartTime carry state between callbacks, and SetDefaultData resets them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JsonEvents.CPREvents.DataModel;
using Zalrevel.Ble.ServiceDefinitions;
using Zalrevel.Ble.ServiceDefinitions.Compression;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.Ble.ServiceDefinitions.Ventilation;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;
using Zalrevel.Helpers.ThreadSafe;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Core.Services.Sessions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace SkillReporter.Core.Presentation.ViewModels.Base.Items
{
    /// <summary>
    /// Extends the sensor manikin item with session charts and records. The overridden event
    /// handlers return before reaching the base handler while SessionData is null, so the base only
    /// sees events once session data exists; OnAdditionalScoreChanged does not call the base at
    /// all.
    /// </summary>
    public class BaseTrainingSessionItemViewModel : BaseSensorManikinItemViewModel
    {
        /// <summary>
        /// Added to the end of the last recorded compression to place a new inactivity start, so
        /// the pause begins 50 ms after that compression's StartTime plus TimeToStop.
        /// </summary>
        private const int ManikinInactivityGapInMilliseconds = 50;
        /// <summary>
        /// Width of the visible chart window: each tick and each session start set the
        /// synchronisation context from 30 seconds before now to now.
        /// </summary>
        private const int IntervalWindowSec = 30;
        /// <summary>
        /// Number of above-threshold ventilation wave samples that must be buffered before a
        /// ventilation point is drawn from the waveform; with 2, the first sample is only stored.
        /// </summary>
        private const int MinimumVentilationWavePointsToDetect = 2;
        /// <summary>
        /// Evaluates to 40 ms, the period passed to Device.StartTimer when a session starts.
        /// </summary>
        private const float IntervalTickMs = 1000f / 25f; // 25 frames per second
        /// <summary>
        /// A reported inactivity start is placed this many seconds before the current session time,
        /// or at 0 when no more time than this has passed.
        /// </summary>
        private const int InactivityStartDurationInSec = 3;
        /// <summary>
        /// For Little firmware, an inactivity time report of this many seconds or fewer opens a
        /// pause in OnCompressionInactivityTimeChanged when none is open yet.
        /// </summary>
        private const int LittleInactivityStartDurationInSec = 4;

        private bool isSelected;
        private bool hasDisconnectedPerSession;
        private bool isSessionStarted;
        private bool isInactivityStarted;
        private bool isFirst;
        private bool isLast;
        private bool hasUpdatedAdditionalScore;
        private bool isGoodHandPosition;
        /// <summary>
        /// Set while a preview session started by StartPrewSessionAsync runs; it makes the session
        /// start immediately and is cleared by StopPreviewSessionAsync.
        /// </summary>
        private bool isPrewSession;
        /// <summary>
        /// When true, the next compression wave sample opens a new path in both compression charts;
        /// session start and every inactivity time report set it, and the first sample drawn
        /// afterwards clears it.
        /// </summary>
        private bool switchToNextCompressionPath = true;
        /// <summary>
        /// When true, the next accepted ventilation wave sample past the buffer threshold creates a
        /// new chart point instead of raising the last one; it is set on reset and after each
        /// completed ventilation.
        /// </summary>
        private bool switchToNextVentilation = true;
        private float goodReleaseThresholdYValue;
        private float lowerVentilationRateChartMaskRelativePercentagePosition;
        private float upperVentilationRateChartMaskRelativePercentagePosition;
        private float lowerVentilationsChartMaskRelativePercentagePosition;
        private float upperVentilationsChartMaskRelativePercentagePosition;
        private float lowerCompressionRateChartMaskRelativePercentagePosition;
        private float upperCompressionRateChartMaskRelativePercentagePosition;
        private float lowerCompressionsChartMaskRelativePercentagePosition;
        private float upperCompressionsChartMaskRelativePercentagePosition;
        private long currentInactivityTimeDuration;
        private long currentInactivityStartTime;
        private CompressionCompleteEvent compressionCompleteEvent;
        private VentilationCompleteEvent ventilationCompleteEvent;
        private ChartTrendingCalculation compressionsChartTrendingCalculator;
        private ChartTrendingCalculation compressionsRateChartTrendingCalculator;
        private ChartTrendingCalculation ventilationsChartTrendingCalculator;
        private ChartTrendingCalculation ventilationsRateChartTrendingCalculator;
        /// <summary>
        /// Starts at 3, is replaced from the limits when session parameters load (0 if the limits
        /// give none), and back-dates the inactivity start when no compression has been recorded
        /// yet.
        /// </summary>
        private byte warningFeedbackTimeoutInSeconds = 3;
        private GuidelineType guidelineType;
        /// <summary>
        /// Accepted ventilation wave samples of the ventilation in progress; their count decides
        /// whether a completed Resusci ventilation corrects the waveform point or adds its own
        /// point.
        /// </summary>
        private readonly List<VentilationWave> ventilationWavePointsBuffer = new List<VentilationWave>();
        private DateTime lastEventStartTime;
        private DateTime lastEventEndTime;
        /// <summary>
        /// Guards SynchronisationContext.Set in the iOS tick path, where the update runs as a
        /// main-thread callback.
        /// </summary>
        private readonly object syncTimeObject = new object();
        private CancellationToken cancellationToken;
        private AedDevice aedDevice;
        private TraningSessionDataModel sessionData;
        private DateTime sessionStartTime;
        private bool isSessionSettingsInitialized;
        private SessionStartType sessionStartType;
        /// <summary>
        /// Shared time window of all session charts; its To value also closes each new pause area
        /// when it is created.
        /// </summary>
        private FixedCanvasSynchronisationContext synchronisationContext;
        private float minCompressionLimit;
        /// <summary>
        /// Default compression rate chart range, 90 to 130; the rate trending calculator receives
        /// whatever values these hold when the calculators are built.
        /// </summary>
        private float minCompressionRateLimit = 90;
        private float maxCompressionRateLimit = 130;
        private float minVentilationLimit;
        private float minVentilationRateLimit;
        private IEnumerable<object> storedVentilationBars;
        private EventHandler resetVentilationAction;
        private EventHandler resetCompressionAction;
        private MvxAsyncCommand renameMinikinCommand;

        public override LimitsSettingsModel Limits => base.Limits;

        public TraningSessionDataModel SessionData
        {
            get => sessionData;
            set
            {
                if (Equals(sessionData, value)) return;

                sessionData = value;

                // Every chart property below reads through SessionData and has no field of its
                // own, so replacing the model must notify each of them.
                RaisePropertyChanged(() => CompressionsChartDataToDraw);
                RaisePropertyChanged(() => CurrentPathPoints);
                RaisePropertyChanged(() => CompressionsChartRowData);

                RaisePropertyChanged(() => PausesAxisData);

                RaisePropertyChanged(() => HandPositionAxisData);
                
                RaisePropertyChanged(() => CompressionRateChartData);
                RaisePropertyChanged(() => VentilationsChartData);
                RaisePropertyChanged(() => VentilationRateChartData);

                RaisePropertyChanged(() => SessionData);
            }
        }

        /// <summary>
        /// Chart properties forward to SessionData and give null when there is no session data.
        /// </summary>
        public IChartData CompressionsChartDataToDraw => SessionData?.CompressionsChartDataToDraw;
        public IChartData CompressionsChartRowData => SessionData?.CompressionsChartRowData;
        /// <summary>
        /// Wraps the values of the last drawn compression path in a new
        /// SynchronizedObservableCollection on every read; ChartHelper receives this wrapper when a
        /// compression completes. With no session data or no paths, the constructor argument is
        /// null.
        /// </summary>
        public IEnumerable<IChartPoint> CurrentPathPoints => new SynchronizedObservableCollection<IChartPoint>(CompressionsChartDataToDraw?.Paths?.LastOrDefault()?.Values);

        public IAxisData PausesAxisData => SessionData?.PausesAxisData;
        
        public IAxisData HandPositionAxisData => SessionData?.HandPositionAxisData;

        public IChartData CompressionRateChartData => SessionData?.CompressionRateChartData;

        public IChartData VentilationsChartData => SessionData?.VentilationsChartData;
        
        public IChartData VentilationRateChartData => SessionData?.VentilationRateChartData;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;

                SetProperty(ref isSelected, value);
            }
        }

        /// <summary>
        /// Read-only views of the manikin state; their change notifications are raised here by
        /// UpdateConnectionState for IsManikinConnected and by UpdateBatteryState for IsLowBattery.
        /// </summary>
        public bool IsManikinConnected => Manikin.State == DeviceState.Connected;

        /// <summary>
        /// Set through UpdateConnectionState when a disconnection happens; StopSessionAsync copies
        /// it into SessionData and then clears it.
        /// </summary>
        public virtual bool HasDisconnectedPerSession
        {
            get => hasDisconnectedPerSession;
            set
            {
                if (hasDisconnectedPerSession == value) return;

                SetProperty(ref hasDisconnectedPerSession, value);
            }
        }

        public bool IsSessionStarted
        {
            get => isSessionStarted;
            set
            {
                if (isSessionStarted == value) return;

                SetProperty(ref isSessionStarted, value);
            }
        }

        public bool IsLowBattery => Manikin.BatteryState == DeviceBatteryState.Critical;

        public CompressionCompleteEvent CompressionCompleteEvent
        {
            get => compressionCompleteEvent;
            set
            {
                if (Equals(compressionCompleteEvent, value)) return;

                SetProperty(ref compressionCompleteEvent, value);
            }
        }

        public bool IsGoodHandPosition
        {
            get => isGoodHandPosition;
            set
            {
                if (isGoodHandPosition == value) return;

                SetProperty(ref isGoodHandPosition, value);
            }
        }

        public virtual VentilationCompleteEvent VentilationCompleteEvent
        {
            get => ventilationCompleteEvent;
            set
            {
                if (Equals(ventilationCompleteEvent, value)) return;

                SetProperty(ref ventilationCompleteEvent, value);
            }
        }

        /// <summary>
        /// Length of the current pause as last reported to OnCompressionInactivityTimeChanged, in
        /// the seconds that method receives; SetDefaultData resets it to 0.
        /// </summary>
        public long CurrentInactivityTimeDuration
        {
            get => currentInactivityTimeDuration;
            set
            {
                if (currentInactivityTimeDuration == value) return;

                SetProperty(ref currentInactivityTimeDuration, value);
            }
        }

        /// <summary>
        /// Start of the current pause in milliseconds since session start. The value -1 set by
        /// SetDefaultData means no start is known, which lets the next qualifying Little-firmware
        /// report add a pause area regardless of distance.
        /// </summary>
        public long CurrentInactivityStartTime
        {
            get => currentInactivityStartTime;
            set
            {
                if (currentInactivityStartTime == value) return;

                SetProperty(ref currentInactivityStartTime, value);
            }
        }

        /// <summary>
        /// Wall-clock span of the latest compression, ventilation or shock: the end is UTC now when
        /// the event arrives and the start is back-dated by its duration; for shocks both are the
        /// arrival time.
        /// </summary>
        public DateTime LastEventStartTime
        {
            get => lastEventStartTime;
            set
            {
                if (DateTime.Equals(lastEventStartTime, value)) return;

                SetProperty(ref lastEventStartTime, value);
            }
        }

        public DateTime LastEventEndTime
        {
            get => lastEventEndTime;
            set
            {
                if (DateTime.Equals(lastEventEndTime, value)) return;

                SetProperty(ref lastEventEndTime, value);
            }
        }

        /// <summary>
        /// Set once additional scoring has been stored in SessionData; nothing in this class clears
        /// it.
        /// </summary>
        public bool HasUpdatedAdditionalScore
        {
            get => hasUpdatedAdditionalScore;
            set
            {
                if (hasUpdatedAdditionalScore == value) return;

                SetProperty(ref hasUpdatedAdditionalScore, value);
            }
        }

        public bool IsFirst
        {
            get => isFirst;
            set
            {
                if (isFirst == value) return;

                SetProperty(ref isFirst, value);
            }
        }

        public bool IsLast
        {
            get => isLast;
            set
            {
                if (isLast == value) return;

                SetProperty(ref isLast, value);
            }
        }

        /// <summary>
        /// Guideline written to the manikin during the one-time session setup; its value is chosen
        /// in the constructor.
        /// </summary>
        public GuidelineType GuidelineType
        {
            get => guidelineType;
            set
            {
                if (guidelineType == value) return;

                SetProperty(ref guidelineType, value);
            }
        }

        public bool IsPrewSession
        {
            get => isPrewSession;
            set
            {
                if (isPrewSession == value) return;

                SetProperty(ref isPrewSession, value);
            }
        }

        /// <summary>
        /// Origin of every session-relative millisecond value; while it is default, the chart and
        /// timing helpers skip their work or return 0.
        /// </summary>
        protected DateTime SessionStartTime
        {
            get => sessionStartTime;
            set
            {
                if (DateTime.Equals(sessionStartTime, value)) return;

                sessionStartTime = value;
                RaisePropertyChanged(() => SessionStartTime);
            }
        }

        /// <summary>
        /// Set after the first start that is not cancelled during the guideline, limits and battery
        /// setup; StopSessionAsync leaves it set, so later sessions reuse those settings.
        /// </summary>
        protected bool IsSessionSettingsInitialized
        {
            get => isSessionSettingsInitialized;
            set
            {
                if (isSessionSettingsInitialized == value) return;

                isSessionSettingsInitialized = value;
                RaisePropertyChanged(() => IsSessionSettingsInitialized);
            }
        }

        /// <summary>
        /// Preview sessions use Immediately; other sessions take the start type from settings.
        /// </summary>
        protected SessionStartType SessionStartType
        {
            get => sessionStartType;
            set
            {
                if (sessionStartType == value) return;

                sessionStartType = value;
                RaisePropertyChanged(() => SessionStartType);
            }
        }

        /// <summary>
        /// Assigned only in the constructor, so every chart bound to it shares one instance for the
        /// view model's lifetime.
        /// </summary>
        public FixedCanvasSynchronisationContext SynchronisationContext
        {
            get => synchronisationContext;
            private set
            {
                if (Equals(synchronisationContext, value)) return;

                synchronisationContext = value;
                RaisePropertyChanged(() => SynchronisationContext);
            }
        }

        /// <summary>
        /// Target and range limits come straight from Limits and are meaningful after
        /// InitializeSessionParamtersAsync has loaded them.
        /// </summary>
        public float UpperCompressionLimit => Limits.CompressionLimits.UpperLimit;

        public float LowerCompressionLimit => Limits.CompressionLimits.LowerLimit;

        /// <summary>
        /// Caps the chart maximum at 100 and falls back to 70 when no compression limits are
        /// loaded: a MaxLimit of 120 gives 100, a MaxLimit of 60 gives 60.
        /// </summary>
        public float MaxCompressionLimit => Math.Min(100, Limits.CompressionLimits?.MaxLimit ?? 70);

        /// <summary>
        /// Lower end of the compression chart range, 0 unless set. The float is passed by value
        /// when the trending calculators are built, so later changes do not affect calculators that
        /// already exist.
        /// </summary>
        public float MinCompressionLimit
        {
            get => minCompressionLimit;
            set
            {
                if (minCompressionLimit == value) return;

                minCompressionLimit = value;
                RaisePropertyChanged(() => MinCompressionLimit);
            }
        }

        /// <summary>
        /// Mask positions are percentages of the chart height; InitializeTrendingCalculators
        /// overwrites them with fixed values and SetProperty notifies the bindings.
        /// </summary>
        public float LowerCompressionsChartMaskRelativePercentagePosition
        {
            get => lowerCompressionsChartMaskRelativePercentagePosition;
            set
            {
                if (lowerCompressionsChartMaskRelativePercentagePosition == value) return;

                SetProperty(ref lowerCompressionsChartMaskRelativePercentagePosition, value);
            }
        }

        public float UpperCompressionsChartMaskRelativePercentagePosition
        {
            get => upperCompressionsChartMaskRelativePercentagePosition;
            set
            {
                if (upperCompressionsChartMaskRelativePercentagePosition == value) return;

                SetProperty(ref upperCompressionsChartMaskRelativePercentagePosition, value);
            }
        }

        /// <summary>
        /// Chart position of the minimum value for a good release, computed by the compressions
        /// calculator once limits are loaded.
        /// </summary>
        public float GoodReleaseThresholdYValue
        {
            get => goodReleaseThresholdYValue;
            set
            {
                if (goodReleaseThresholdYValue == value) return;

                SetProperty(ref goodReleaseThresholdYValue, value);
            }
        }

        public bool IsCprFeedbackAvailable => RuntimeValues.FeatureFlags.CprFeedbackEnable;

        public float UpperCompressionRateLimit => Limits.CompressionRateLimits.UpperLimit;

        public float LowerCompressionRateLimit => Limits.CompressionRateLimits.LowerLimit;

        /// <summary>
        /// Like the other Min and Max values, these rate bounds are captured by the matching
        /// calculator only when the calculators are built.
        /// </summary>
        public float MinCompressionRateLimit
        {
            get => minCompressionRateLimit;
            set
            {
                if (minCompressionRateLimit == value) return;

                minCompressionRateLimit = value;
                RaisePropertyChanged(() => MinCompressionRateLimit);
            }
        }

        public float MaxCompressionRateLimit
        {
            get => maxCompressionRateLimit;
            set
            {
                if (maxCompressionRateLimit == value) return;

                maxCompressionRateLimit = value;
                RaisePropertyChanged(() => MaxCompressionRateLimit);
            }
        }

        public float LowerCompressionRateChartMaskRelativePercentagePosition
        {
            get => lowerCompressionRateChartMaskRelativePercentagePosition;
            set
            {
                if (lowerCompressionRateChartMaskRelativePercentagePosition == value) return;

                SetProperty(ref lowerCompressionRateChartMaskRelativePercentagePosition, value);
            }
        }

        public float UpperCompressionRateChartMaskRelativePercentagePosition
        {
            get => upperCompressionRateChartMaskRelativePercentagePosition;
            set
            {
                if (upperCompressionRateChartMaskRelativePercentagePosition == value) return;

                SetProperty(ref upperCompressionRateChartMaskRelativePercentagePosition, value);
            }
        }

        public float UpperVentilationLimit => Limits.VentilationLimits.UpperLimit;

        public float LowerVentilationLimit => Limits.VentilationLimits.LowerLimit;

        public float MaxVentilationLimit => Limits.VentilationLimits.MaxLimit;

        public float MinVentilationLimit
        {
            get => minVentilationLimit;
            set
            {
                if (minVentilationLimit == value) return;

                minVentilationLimit = value;
                RaisePropertyChanged(() => MinVentilationLimit);
            }
        }

        public float LowerVentilationsChartMaskRelativePercentagePosition
        {
            get => lowerVentilationsChartMaskRelativePercentagePosition;
            set
            {
                if (lowerVentilationsChartMaskRelativePercentagePosition == value) return;

                SetProperty(ref lowerVentilationsChartMaskRelativePercentagePosition, value);
            }
        }

        public float UpperVentilationsChartMaskRelativePercentagePosition
        {
            get => upperVentilationsChartMaskRelativePercentagePosition;
            set
            {
                if (upperVentilationsChartMaskRelativePercentagePosition == value) return;

                SetProperty(ref upperVentilationsChartMaskRelativePercentagePosition, value);
            }
        }

        public float UpperVentilationRateLimit => Limits.VentilationRateLimits.UpperLimit;

        public float LowerVentilationRateLimit => Limits.VentilationRateLimits.LowerLimit;

        public float MinVentilationRateLimit
        {
            get => minVentilationRateLimit;
            set
            {
                if (minVentilationRateLimit == value) return;

                minVentilationRateLimit = value;
                RaisePropertyChanged(() => MinVentilationRateLimit);
            }
        }

        public float MaxVentilationRateLimit => Limits.VentilationRateLimits.MaxLimit;

        public float LowerVentilationRateChartMaskRelativePercentagePosition
        {
            get => lowerVentilationRateChartMaskRelativePercentagePosition;
            set
            {
                if (lowerVentilationRateChartMaskRelativePercentagePosition == value) return;

                SetProperty(ref lowerVentilationRateChartMaskRelativePercentagePosition, value);
            }
        }

        public float UpperVentilationRateChartMaskRelativePercentagePosition
        {
            get => upperVentilationRateChartMaskRelativePercentagePosition;
            set
            {
                if (upperVentilationRateChartMaskRelativePercentagePosition == value) return;

                SetProperty(ref upperVentilationRateChartMaskRelativePercentagePosition, value);
            }
        }

        public IEnumerable<object> StoredVentilationBars
        {
            get => storedVentilationBars;
            set
            {
                if (Equals(storedVentilationBars, value)) return;

                storedVentilationBars = value;
                RaisePropertyChanged(() => StoredVentilationBars);
            }
        }

        /// <summary>
        /// Chart views attach reset handlers here; SetDefaultData invokes them and
        /// UnsubscribeToCharacteristics detaches all of them.
        /// </summary>
        public EventHandler ResetVentilationAction
        {
            get => resetVentilationAction;
            set
            {
                if (Equals(resetVentilationAction, value)) return;

                resetVentilationAction = value;
                RaisePropertyChanged(() => ResetVentilationAction);
            }
        }

        public EventHandler ResetCompressionAction
        {
            get => resetCompressionAction;
            set
            {
                if (Equals(resetCompressionAction, value)) return;

                resetCompressionAction = value;
                RaisePropertyChanged(() => ResetCompressionAction);
            }
        }

        /// <summary>
        /// Opens a dialog for a custom name and is wired to OnRenameManikinAsync in the
        /// constructor.
        /// </summary>
        public MvxAsyncCommand RenameMinikinCommand
        {
            get => renameMinikinCommand;
            set
            {
                if (Equals(renameMinikinCommand, value)) return;

                renameMinikinCommand = value;
                RaisePropertyChanged(() => RenameMinikinCommand);
            }
        }

        protected ICrashAnalyticsService AnalyticsService { get; }

        protected IGuidelinesService GuidelinesService { get; }

        protected IDialogService DialogService { get; }

        protected IDatabaseService DatabaseService { get; }

        public BaseTrainingSessionItemViewModel(ManikinDevice manikin,
                                                ISettingService settingService,
                                                IRuntimeValuesService runtimeValuesService,
                                                IManikinsService manikinsService,
                                                ICrashAnalyticsService analyticsService,
                                                IGuidelinesService guidelinesService,
                                                IDialogService dialogService,
                                                IDatabaseService databaseService,
                                                ISessionsService sessionService,
                                                CancellationToken cancellationToken,
                                                ResuscitationProtocolType protocolType)
            : base(manikin, settingService, runtimeValuesService, sessionService, manikinsService)
        {
            AnalyticsService = analyticsService;
            GuidelinesService = guidelinesService;
            DialogService = dialogService;
            DatabaseService = databaseService;
            // StartSessionAsync uses this protocol unless a protocol override is passed to it.
            Protocol = protocolType;

            this.cancellationToken = cancellationToken;
            SynchronisationContext = new FixedCanvasSynchronisationContext();
            RenameMinikinCommand = new MvxAsyncCommand(OnRenameManikinAsync);
            // Little firmware with any guideline other than ERC uses AHA. Little firmware under
            // ERC, and every other firmware type, use the guideline from settings, so Little with
            // ERC stays ERC.
            GuidelineType = manikin.DeviceFirmwareType == DeviceFirmwareType.Little &&
                            SettingsService.Guideline != GuidelineType.Erc
                ? GuidelineType.Aha
                : SettingsService.Guideline;

            // Resets the per-session state so the item starts with no buffered ventilation and no
            // open pause.
            SetDefaultData();
        }

        /// <summary>
        /// Prepares the manikin and starts a live session: it sets the protocol, runs the one-time
        /// guideline and limits setup, creates fresh session data, moves the chart window, starts
        /// the tick timer and hooks the first configured AED. An OperationCanceledException ends
        /// the method quietly. A cancel before IsSessionStarted is set leaves the item not started;
        /// a cancel after it skips only the AED hookup. Other exceptions are reported and rethrown.
        /// </summary>
        public virtual async Task StartSessionAsync(ResuscitationProtocolType? fakeProtocolType = null)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A passed protocol overrides Protocol for this session only;
                // StartPrewSessionAsync passes CPR this way.
                var protocolType = fakeProtocolType ?? Protocol;
                await InitializeProtocolAsync(protocolType).ConfigureAwait(true);

                cancellationToken.ThrowIfCancellationRequested();

                // Runs once per instance: the guideline write, limits load and battery read are
                // skipped on later starts once the flag is set.
                if (!IsSessionSettingsInitialized)
                {
                    await GuidelinesService.SetGuidelineAsync(Manikin, GuidelineType).ConfigureAwait(true);

                    cancellationToken.ThrowIfCancellationRequested();

                    // Loads limits and builds the trending calculators. Its failures are shown in
                    // a dialog instead of being thrown, so the flag below is still set afterwards.
                    await InitializeSessionParamtersAsync();

                    cancellationToken.ThrowIfCancellationRequested();

                    await UpdateBatteryState();

                    cancellationToken.ThrowIfCancellationRequested();

                    IsSessionSettingsInitialized = true;
                }

                // A new data model per session. The title for Little firmware comes from
                // GetManikinTitleForLittle, and the CPR type uses the Little-specific mapping only
                // on a BLE connection.
                SessionData = new TraningSessionDataModel
                {
                    Title = Manikin.DeviceFirmwareType == DeviceFirmwareType.Little
                        ? GetManikinTitleForLittle(DeviceName)
                        : DeviceName,
                    Protocol = protocolType,
                    ChestCompressionTarget = SettingsService.ChestCompressionTarget,
                    Manikin = Manikin,
                    IsHandPositionAvailable = IsHandPositionAvailable,
                    HasHandPositionFeedbackTurnOn = SettingsService.HasHandPositionFeedbackTurnOn,
                    HasTooDeepCompressionsTurnOn = SettingsService.GetSettingsDataByDeviceType<bool>(Manikin, nameof(SessionData.HasTooDeepCompressionsTurnOn)),
                    Limits = Limits,
                    Guideline = GuidelineType,
                    CprType = RuntimeValues.ConnectioneType == ConnectionDeviceType.Ble
                        ? Manikin.DeviceFirmwareType == DeviceFirmwareType.Little
                            ? Manikin.FamilyType.CprTypeFromSettingsByLittleDeviceType(SettingsService)
                            : Manikin.FamilyType.CprTypeFromSettingsByDeviceType(SettingsService)
                        : Manikin.FamilyType.CprTypeFromSettingsByDeviceType(SettingsService)
                };

                // Needed because after success session last values are stored in chart's canvas and the next time new session is started, old values are loaded first and then resetted.
                SynchronisationContext.Set(DateTime.UtcNow.ConvertToGregorianCalendar() - TimeSpan.FromSeconds(IntervalWindowSec), DateTime.UtcNow.ConvertToGregorianCalendar());
                
                // Bindings are notified again after the window has moved, in addition to the
                // notifications raised by the SessionData setter.
                RaiseChartsDataPropertyChanged();

                SessionStartType = IsPrewSession ? SessionStartType.Immediately : SettingsService.SessionStartType;
                IsSessionStarted = true;
                // The first compression sample opens a new path, and the first inactivity start
                // adds a pause area.
                switchToNextCompressionPath = true;
                isInactivityStarted = false;

                // The timer repeats while OnUpdatedTick returns true, which stops once the session
                // ends or the manikin disconnects; each session start creates its own timer.
                Device.StartTimer(TimeSpan.FromMilliseconds(IntervalTickMs), OnUpdatedTick);

                cancellationToken.ThrowIfCancellationRequested();

                // Uses the first configured AED among the scanned devices; its shock counter
                // changes are followed only when the shock feature flag is on.
                aedDevice = ManikinsService.GetScannedAedDevices().FirstOrDefault(i => i.IsConfigured);
                if (aedDevice != null && RuntimeValues.FeatureFlags.IsShockEnabled)
                {
                    aedDevice.BleDevice.AdvertisedAedInfo.PropertyChanged += OnAedPropertyChanged;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Closes a session by copying the disconnect flag into the current data and recording a
        /// pause that is still open at stop time. It then clears the connection flag and the
        /// session state. SessionData itself is not replaced here, so the last session's data stays
        /// readable.
        /// </summary>
        public virtual Task StopSessionAsync(bool addDelay)
        {
            if (SessionData != null)
            {
                SessionData.HasDisconnectedPerSession = HasDisconnectedPerSession;
                
                // Runs before the reset below so it sees the inactivity state and start time of
                // the ending session.
                HandleEndingInactivity();
            }

            HasDisconnectedPerSession = false;
            IsSessionStarted = false;

            SetDefaultData();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Hooks for derived sessions to update scoring and statistics; here they complete at once.
        /// </summary>
        public virtual Task UpdateSessionScoreAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task UpdateSessionStatisticsAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Method to prepare events when reconnecting immediately after session ends.
        /// </summary>
        public async Task StartPrewSessionAsync()
        {
            // Characteristics are subscribed first, then the manikin's session is aborted, the
            // state is reset and the preview starts with the CPR protocol. IsBusy stays true
            // throughout and is cleared even on failure.
            try
            {
                IsPrewSession = true;
                IsBusy = true;
                await SubscribeToCharacteristicsAsync();
                await SessionsService.AbortSessionAsync(Manikin);
                SetDefaultData();
                await StartSessionAsync(ResuscitationProtocolType.CPR);
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Leaves preview mode without the SessionData bookkeeping that StopSessionAsync does.
        /// </summary>
        public virtual Task StopPreviewSessionAsync()
        {
            IsSessionStarted = false;
            IsPrewSession = false;
            SetDefaultData();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Always refreshes IsManikinConnected, and a value updates the disconnect flag as well.
        /// True also marks the current SessionData, while false clears only the view model flag, so
        /// after a disconnect and reconnect the session data keeps its true value.
        /// </summary>
        public void UpdateConnectionState(bool? hasDisconnectedPerSession = null)
        {
            RaisePropertyChanged(() => IsManikinConnected);

            if (hasDisconnectedPerSession == null) return;

            HasDisconnectedPerSession = hasDisconnectedPerSession.Value;

            if (HasDisconnectedPerSession && SessionData != null)
            {
                SessionData.HasDisconnectedPerSession = true;
            }
        }

        /// <summary>
        /// Removes every handler attached to the reset actions one delegate at a time through the
        /// property setter. Each removal raises a change notification, and both properties end as
        /// null. The AED subscription made at session start is removed too.
        /// </summary>
        public override void UnsubscribeToCharacteristics()
        {
            base.UnsubscribeToCharacteristics();

            if (ResetVentilationAction != null)
            {
                foreach (var handler in ResetVentilationAction.GetInvocationList())
                {
                    ResetVentilationAction -= handler as EventHandler;
                }
            }

            if (ResetCompressionAction != null)
            {
                foreach (var handler in ResetCompressionAction.GetInvocationList())
                {
                    ResetCompressionAction -= handler as EventHandler;
                }
            }

            if (aedDevice != null)
            {
                aedDevice.BleDevice.AdvertisedAedInfo.PropertyChanged -= OnAedPropertyChanged;
            }
        }

        /// <summary>
        /// Reset handlers run first so chart views clear before the local state. An exception from
        /// either handler is swallowed, which skips any handler after it, and the rest of the reset
        /// still runs.
        /// </summary>
        protected override void SetDefaultData()
        {
            try
            {
                ResetVentilationAction?.Invoke(this, EventArgs.Empty);
                ResetCompressionAction?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                // ignored
            }

            ventilationWavePointsBuffer.Clear();
            switchToNextVentilation = true;
            // -1 marks that no pause start is known.
            CurrentInactivityStartTime = -1;
            CurrentInactivityTimeDuration = 0;
            CompressionInactivityTime = TimeSpan.Zero;
            IsGoodHandPosition = false;

            base.SetDefaultData();
        }

        /// <summary>
        /// Sends the manikin's lifetime counters to analytics, skipping disconnected manikins and
        /// manikins the helper reports as already logged today.
        /// </summary>
        protected async Task TrackManikinLifeTimeInfo()
        {
            if (!IsManikinConnected) return;

            try
            {
                var helper = new ManikinLifeTimeDataHelper(SettingsService);
                if (helper.IsTodayLogged(Manikin.Id)) return;

                var device = ManikinsService.DevicesExtraData.FirstOrDefault(d => d.Device.Id == Manikin.Id);
                ManikinLifeTimeData info = await ManikinsService.GetManikinLifeTimeData(Manikin);

                // With no lifetime data every counter is null, and the two Convert.ToInt32 calls
                // receive null and give 0; the skill guide runtime is converted from minutes by
                // multiplying with AnalyticsHelper.SecondsInMinute.
                var metrics = new ManikinLifetimeMetrics
                {
                    BatteryChangeCounter = info?.NumberOfBatteryChanges,
                    CompressionCounter = info?.TotalNumberOfCompressions,
                    VentilationCounter = info?.TotalNumberOfVentilations,
                    PowerButtonPressCounter = info?.NumberOfPowerButtonPressEvents,
                    PowerOnCounter = info?.NumberOfPowerOnEvents,
                    SkillguideButtonPressCounter = info?.SkillguideButtonPressCount,
                    SkillguideRuntimeS = Convert.ToInt32(info?.SkillguideRunTimeMinutes *
                                                         AnalyticsHelper.SecondsInMinute),
                    UptimeS = Convert.ToInt32(info?.LifeTimeRunTimeSeconds)
                };

                AnalyticProvider.TrackManikinLifetimeInfo(device, metrics);

                // The manikin is marked as logged only after tracking succeeds, so an exception
                // leads to another attempt on the next call.
                helper.AddDevice(Manikin.Id);
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        private async Task OnRenameManikinAsync()
        {
            try
            {
                var response = await DialogService
                    .ShowEntryAsync(Resources.DialogView_CustomName_Title,
                        Resources.DialogView_CustomName_Message, DeviceName,
                        Resources.DialogView_CustomName_Placeholder, AlertObjectViewType.None).ConfigureAwait(true);

                // A null, empty or whitespace answer leaves the name unchanged; otherwise the new
                // name replaces DeviceName and the current session title.
                if (string.IsNullOrWhiteSpace(response)) return;

                DeviceName = response;

                if (SessionData != null)
                {
                    SessionData.Title = response;
                }

                await RaisePropertyChanged(() => DeviceName);

                AnalyticProvider.TrackEvent("Session Item", InteractionType.Press, "Rename",
                    EventType.Usage);
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Maps the app protocol to the BLE protocol using the chest compression target; a Little
        /// baby manikin under the ERC guideline gets the AHA protocol instead.
        /// </summary>
        private Task InitializeProtocolAsync(ResuscitationProtocolType protocolType)
        {
            var bleProtocolType =
                protocolType.ToBleCprProtocolEnum(SettingsService.ChestCompressionTarget);
            if (Manikin.DeviceFirmwareType == DeviceFirmwareType.Little &&
                Manikin.FamilyType == ManikinFamilyType.Baby &&
                SettingsService.Guideline == GuidelineType.Erc)
            {
                bleProtocolType = CprProtocolEnum.AHA;
            }

            return SessionHelper.SetProtocolAsync(Manikin, bleProtocolType);
        }

        /// <summary>
        /// Loads the manikin's limits, builds the trending calculators from them and takes the
        /// warning feedback timeout. Failures are tracked and shown in a warning dialog, with the
        /// message and stack trace in debug builds, and are not rethrown.
        /// </summary>
        private async Task InitializeSessionParamtersAsync()
        {
            try
            {
                Limits = await GuidelinesService.GetLimitsAsync(Manikin).ConfigureAwait(true);
                InitializeTrendingCalculators();

                // Falls back to 0 when the limits or their inactivity section are missing.
                warningFeedbackTimeoutInSeconds = Limits?.CompressionInactivity?.WarningFeedbackTimeoutInSeconds ?? 0;
            }
            catch (Exception e) when (e != null)
            {
                AnalyticsService.TrackError(e);
                if (IsDebug)
                {
                    await DialogService.ShowComfirmAsync(Resources.Warning,
                            "InitializeSessionParamters Async Debug message " +
                            Environment.NewLine + " " +
                            e.Message + " " + Environment.NewLine + " " +
                            e.StackTrace, Resources.Okay, alertObjectViewType: AlertObjectViewType.Warning)
                        .ConfigureAwait(true);
                }
                else
                {
                    await DialogService.ShowComfirmAsync(Resources.Warning,
                        "An error occurred while writing Guidelines. Try revisiting the page.",
                        Resources.Okay, alertObjectViewType: AlertObjectViewType.Warning).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// The mask percentages are assigned before the calculators are built because each
        /// calculator takes them as constructor arguments, together with the Min/Max and
        /// Lower/Upper values of the same chart. The calculators therefore reflect the limits
        /// loaded just before this call.
        /// </summary>
        private void InitializeTrendingCalculators()
        {
            LowerVentilationRateChartMaskRelativePercentagePosition = 25;
            UpperVentilationRateChartMaskRelativePercentagePosition = 75;

            LowerVentilationsChartMaskRelativePercentagePosition = 50;
            UpperVentilationsChartMaskRelativePercentagePosition = 75;

            LowerCompressionRateChartMaskRelativePercentagePosition = 20;
            UpperCompressionRateChartMaskRelativePercentagePosition = 80;

            LowerCompressionsChartMaskRelativePercentagePosition = 70;
            UpperCompressionsChartMaskRelativePercentagePosition = 85;

            compressionsChartTrendingCalculator = new ChartTrendingCalculation(
                LowerCompressionsChartMaskRelativePercentagePosition, UpperCompressionsChartMaskRelativePercentagePosition,
                MinCompressionLimit, MaxCompressionLimit,
                LowerCompressionLimit, UpperCompressionLimit);

            compressionsRateChartTrendingCalculator = new ChartTrendingCalculation(
                LowerCompressionRateChartMaskRelativePercentagePosition, UpperCompressionRateChartMaskRelativePercentagePosition,
                MinCompressionRateLimit, MaxCompressionRateLimit,
                LowerCompressionRateLimit, UpperCompressionRateLimit);

            ventilationsChartTrendingCalculator = new ChartTrendingCalculation(
                LowerVentilationsChartMaskRelativePercentagePosition, UpperVentilationsChartMaskRelativePercentagePosition,
                MinVentilationLimit, MaxVentilationLimit,
                LowerVentilationLimit, UpperVentilationLimit);

            ventilationsRateChartTrendingCalculator = new ChartTrendingCalculation(
                LowerVentilationRateChartMaskRelativePercentagePosition, UpperVentilationRateChartMaskRelativePercentagePosition,
                MinVentilationRateLimit, MaxVentilationRateLimit,
                LowerVentilationRateLimit, UpperVentilationRateLimit);

            // Needs compressionsChartTrendingCalculator, so it runs after the calculators exist.
            InitializeAdditionalChartInfo();
        }

        private void InitializeAdditionalChartInfo()
        {
            GoodReleaseThresholdYValue = compressionsChartTrendingCalculator.GetRelativePercentagePointPosition(
                Limits.CompressionLimits.MinimumValueForGoodRelease, false);
        }

        /// <summary>
        /// A failed battery read is only tracked, and IsLowBattery is re-evaluated in either case.
        /// </summary>
        private async Task UpdateBatteryState()
        {
            try
            {
                if (Manikin.State == DeviceState.Connected)
                {
                    await ManikinsService.GetBatteryStateAsync(Manikin);
                }
            }
            catch (Exception e)
            {
                AnalyticsService.TrackError(e);
            }

            await RaisePropertyChanged(() => IsLowBattery);
        }

        /// <summary>
        /// Timer callback. Returning false ends the timer once the session has stopped or the
        /// manikin has disconnected. Otherwise it slides the shared window so a tick at time t
        /// shows t − 30 s to t.
        /// </summary>
        private bool OnUpdatedTick()
        {
            if (!IsSessionStarted || !IsManikinConnected)
            {
                return false;
            }

            var to = DateTime.UtcNow.ConvertToGregorianCalendar();
            var from = to - TimeSpan.FromSeconds(IntervalWindowSec);

            // On iOS the window update is posted to the main thread under a lock, and the tick
            // returns without waiting for it.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    lock (syncTimeObject)
                    {
                        SynchronisationContext.Set(from, to);
                    }
                });
            }
            else
            {
                SynchronisationContext.Set(from, to);
            }

            return true;
        }

        /// <summary>
        /// A change of the AED's shock counter is treated as a delivered shock.
        /// </summary>
        private void OnAedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Zalrevel.Ble.AdvertisementInfos.AdvertisedAedInfo.ShockCounter))
            {
                OnAedEventDelivered(0);
            }
        }

        /// <summary>
        /// Notifies every chart binding except CompressionsChartRowData and CurrentPathPoints.
        /// </summary>
        private void RaiseChartsDataPropertyChanged()
        {
            RaisePropertyChanged(() => CompressionsChartDataToDraw);
            RaisePropertyChanged(() => PausesAxisData);
            RaisePropertyChanged(() => HandPositionAxisData);
            RaisePropertyChanged(() => CompressionRateChartData);
            RaisePropertyChanged(() => VentilationRateChartData);
            RaisePropertyChanged(() => VentilationsChartData);
        }

        /// <summary>
        /// Lets ChartHelper set up the points of the current compression path from the completed
        /// event, using the limits and the too-deep setting stored in the session data.
        /// </summary>
        private void InitializeCompressionPointsOnCompressionsPath(CompressionCompleteEvent completeEvent)
        {
            if (SessionData == null) return;

            ChartHelper.InitializeCompressionPointsOnCompressionPath(CurrentPathPoints, completeEvent,
                SessionData?.Limits, SessionData?.HasTooDeepCompressionsTurnOn ?? false);
        }

        /// <summary>
        /// Passes the current path and the drawn path list to ChartHelper.AddCompressionPath after
        /// each completed compression.
        /// </summary>
        private void ProcessCompressionEventForChart()
        {
            if (SessionData == null) return;

            ChartHelper.AddCompressionPath(CurrentPathPoints, SessionData?.CompressionsChartDataToDraw?.Paths);
        }

        /// <summary>
        /// Marks the span from the compression's start to its start plus TimeToStop, both relative
        /// to SessionStartTime, as good when the hand position is Okay.
        /// </summary>
        private void ProcessHandPositionChartData(CompressionCompleteEvent e)
        {
            if (SessionData == null ||
                e == null) return;

            ChartHelper.AddHandPositionArea(SessionStartTime.AddMilliseconds(e.StartTime),
                SessionStartTime.AddMilliseconds(e.StartTime + e.TimeToStop),
                e.HandPosition == HandPosition.Okay,
                HandPositionAxisData);
        }

        /// <summary>
        /// Adds a rate point spanning the compression. The rate counts as in target when it lies
        /// within both rate limits inclusive, so with limits 100 and 120 a rate of 120 is good and
        /// 121 is not.
        /// </summary>
        private void ProcessCompressionRateChartData(CompressionCompleteEvent newValue)
        {
            if (SessionData == null || SessionStartTime == default) return;

            ChartHelper.AddPointToRatePath(SessionStartTime.AddMilliseconds(newValue.StartTime),
                SessionStartTime.AddMilliseconds(newValue.StartTime + newValue.TimeToStop),
                compressionsRateChartTrendingCalculator.GetRelativePercentagePointPosition(newValue.CompressionRate, false),
                CompressionRateChartData,
                newValue.CompressionRate <= UpperCompressionRateLimit && newValue.CompressionRate >= LowerCompressionRateLimit);
        }

        /// <summary>
        /// Appends one compression sample to the last path of both compression charts, opening a
        /// new path first when switchToNextCompressionPath is set. The same point object goes into
        /// the drawn path and the raw path. A sample whose position already exists in the drawn
        /// path is dropped from both.
        /// </summary>
        private void AddWavePointToCompressionsChartPath(CompressionWave newValue)
        {
            if (SessionData == null || SessionStartTime == default) return;

            if (switchToNextCompressionPath)
            {
                SessionData.CompressionsChartDataToDraw?.Paths?.Add(new CompressionPathModel { IsGood = true });
                SessionData.CompressionsChartRowData?.Paths?.Add(new CompressionPathModel { IsGood = true });
                switchToNextCompressionPath = false;
            }

            var point = new CompressionPointModel(SessionStartTime.AddMilliseconds(newValue.TimeStamp),
                compressionsChartTrendingCalculator.GetInvertedRelativePercentagePointPosition(Convert.ToInt32(newValue.Value)))
            {
                TimeStamp = newValue.TimeStamp,
                RealValue = newValue.Value
            };

            try
            {
                var lastPath = SessionData.CompressionsChartDataToDraw.Paths.LastOrDefault();
                var lastRowPath = SessionData.CompressionsChartRowData.Paths.LastOrDefault();

                if (lastPath != null &&
                    lastRowPath != null &&
                    !lastPath.Keys.Contains(point.Position) &&
                    !lastPath.ContainsKey(point.Position))
                {
                    lastPath.Add(point);
                    lastRowPath.Add(point);
                }
            }
            catch (ArgumentException argumentException)
            {
                // An ArgumentException from adding a point is tracked and the sample is dropped.
                AnalyticsService.TrackError(argumentException);
            }
        }

        /// <summary>
        /// The pause area runs from the given session time to the current end of the chart window,
        /// and OnCompressionInactivityTimeChanged updates it later.
        /// </summary>
        private void AddPauseAreaOnChart(uint valueMs)
        {
            if (SessionData == null) return;

            var pauseArea = new PauseAreaModel(SessionStartTime.AddMilliseconds(valueMs), SynchronisationContext.To, true);

            SessionData.PausesAxisData.Areas.Add(pauseArea);
        }

        /// <summary>
        /// Pauses shorter than 10 seconds count as good: 9 is good, 10 is not.
        /// </summary>
        private bool IsGoodInactivitySec(uint valueSec)
        {
            return valueSec < 10;
        }

        /// <summary>
        /// Builds a ventilation point from the waveform. Samples of zero or below the detection
        /// threshold are ignored, and the first accepted sample is only buffered. With a threshold
        /// of 50, switchToNextVentilation set and samples 100, 300, 500, 400: 100 is buffered, 300
        /// creates a point, 500 raises it to 500, and 400 leaves it unchanged.
        /// </summary>
        private void AddWavePointToVentilationsChart(VentilationWave newValue)
        {
            if (SessionData == null || SessionStartTime == default || newValue == null) return;
            if (newValue.Value == 0 || newValue.Value < Limits.VentilationLimits.MinimumValueForEventDetection) return;

            ventilationWavePointsBuffer.Add(newValue);

            if (ventilationWavePointsBuffer.Count < MinimumVentilationWavePointsToDetect) return;
            
            // A new point is created only while OnVentilationComplete is false. The Little branch
            // sets it true after each completed ventilation, and while it stays true, samples can
            // only raise the last point.
            if (!OnVentilationComplete && switchToNextVentilation)
            {
                switchToNextVentilation = false;

                SessionData.VentilationsChartData.Points.Add(
                    new VentilationPointModel(SessionStartTime.AddMilliseconds(newValue.TimeStamp),
                        ventilationsChartTrendingCalculator.GetRelativePercentagePointPosition(newValue.Value, false),
                        false,
                        newValue.TimeStamp) {RealValue = newValue.Value});
                return;
            }

            // Later samples of the same ventilation move the last point up only when they exceed
            // its recorded peak.
            if (SessionData?.VentilationsChartData?.Points?.LastOrDefault() is VentilationPointModel point &&
                point.RealValue < newValue.Value)
            {
                point.Value = ventilationsChartTrendingCalculator.GetRelativePercentagePointPosition(newValue.Value, true);
                point.RealValue = newValue.Value;
            }
        }

        /// <summary>
        /// Adds a ventilation point from a completed event instead of from waveform samples. The
        /// point's Value is then replaced by the calculator result with the flag true, as in the
        /// Resusci correction path. A rate path is created on the first call. A rate point is added
        /// only when StartTime is not 0, which is the value the back-dating clamps to.
        /// </summary>
        private void AddWavePointToVentilationsChart(VentilationCompleteEvent newValue)
        {
            if (SessionData == null || SessionStartTime == default || newValue == null) return;
            if (newValue.PeakVolume == 0 || newValue.PeakVolume < Limits.VentilationLimits.MinimumValueForEventDetection) return;

            var point = new VentilationPointModel(
                SessionStartTime.AddMilliseconds(newValue.StartTime),
                ventilationsChartTrendingCalculator.GetRelativePercentagePointPosition(newValue.PeakVolume, false),
                IsGoodVentilation(newValue.PeakVolume),
                newValue.StartTime)
            {
                Value = ventilationsChartTrendingCalculator.GetRelativePercentagePointPosition(newValue.PeakVolume, true), 
                RealValue = newValue.PeakVolume
            };

            VentilationsChartData.Points.Add(point);

            if (!VentilationRateChartData.Paths.Any())
            {
                var path = new RatePathModel {IsGood = IsGoodVentilation(newValue.PeakVolume)};
                VentilationRateChartData.Paths.Add(path);
            }

            if (newValue.StartTime != 0)
            {
                var vpoint = new ChartPoint(SessionStartTime.AddMilliseconds(newValue.StartTime),
                    ventilationsRateChartTrendingCalculator.GetRelativePercentagePointPosition(newValue.VentilationRate,
                        false));

                VentilationRateChartData.Paths.LastOrDefault()?.Add(vpoint);
            }
        }

        /// <summary>
        /// Adds the rate point of a completed ventilation to the last rate path, creating the first
        /// path when none exists; a point at a position already in that path is skipped.
        /// </summary>
        private void AddPointOnVentilationRateChart(VentilationCompleteEvent newValue)
        {
            if (SessionData == null || SessionStartTime == default) return;

            if (!VentilationRateChartData.Paths.Any())
            {
                var path = new RatePathModel {IsGood = IsGoodVentilation(newValue.PeakVolume)};
                VentilationRateChartData.Paths.Add(path);
            }
            
            var point = new ChartPoint(SessionStartTime.AddMilliseconds(newValue.StartTime),
                ventilationsRateChartTrendingCalculator.GetRelativePercentagePointPosition(
                    newValue.VentilationRate, false));
           
            var lastRatePath = VentilationRateChartData.Paths.Last();

            if (!lastRatePath.Keys.Contains(point.Position))
                lastRatePath.Add(point);
        }

        /// <summary>
        /// The lower limit is inclusive and the upper limit exclusive: with limits 400 and 700, 400
        /// is good and 700 is not.
        /// </summary>
        private bool IsGoodVentilation(double value)
        {
            return value < UpperVentilationLimit && value >= LowerVentilationLimit;
        }

        /// <summary>
        /// Milliseconds since SessionStartTime plus transition, clamped at 0; a negative transition
        /// back-dates an event by its duration. At 5000 ms elapsed a transition of -600 gives 4400,
        /// while at 300 ms elapsed it gives 0. Returns 0 with no session data or start time.
        /// </summary>
        private uint GetCurrentTimeFromSessionStartTime(int transition = 0)
        {
            if (SessionData == null || SessionStartTime == default) return 0;
            var currentDifMS = ((DateTime.UtcNow.ConvertToGregorianCalendar() - SessionStartTime).TotalMilliseconds + transition);
        
            return Convert.ToUInt32(currentDifMS >= 0 ? currentDifMS : 0 );
        }

        /// <summary>
        /// Turns a completed compression into chart and record data. StartTime must be back-dated
        /// first because the path, hand position and rate helpers all place the compression by it.
        /// A shock's post-shock time is set while LastEventType still shows the shock, before the
        /// base handler runs.
        /// </summary>
        protected override void OnCompressionCompleteEventChanged(CompressionCompleteEvent newValue)
        {
            if (SessionData == null) return;

            CompressionComplete = new CompressionComplete
            {
                MaxCompressionDepth = newValue.MaxCompressionDepth, 
                IncompleteRelease = newValue.IncompleteRelease
            };

            // The event arrives at its end, so its start is now minus TimeToStop: at 8000 ms
            // elapsed with TimeToStop 450, StartTime becomes 7550.
            newValue.StartTime = GetCurrentTimeFromSessionStartTime(-newValue.TimeToStop);
            
            InitializeCompressionPointsOnCompressionsPath(newValue);
            ProcessCompressionEventForChart();
            ProcessHandPositionChartData(newValue);
            ProcessCompressionRateChartData(newValue);

            if (LastEventType == TrainingEventType.ShockDelivered && SessionData.ShockData.Any())
            {
                SessionData.ShockData.Last().PostShock = GetCurrentTimeFromSessionStartTime();
            }

            base.OnCompressionCompleteEventChanged(newValue);

            CompressionCompleteEvent = newValue;
            IsGoodHandPosition = newValue.HandPosition == HandPosition.Okay;

            // Also stamps the wall-clock span of the event, back-dated by TimeToStop.
            LastEventEndTime = DateTime.UtcNow.ConvertToGregorianCalendar();
            LastEventStartTime = LastEventEndTime.AddMilliseconds(-newValue.TimeToStop);

            SessionData.CompressionData.Add(new CompressionEventModel(newValue));
        }

        /// <summary>
        /// Stamps each compression sample with session time and decides whether it is drawn. A
        /// sample at or above the detection threshold ends the current inactivity: the pause is
        /// stored in CompressionInactivityData, or the duration is updated when a record with the
        /// same start time exists. While a pause is open, weaker samples are not drawn. If Limits
        /// or its compression limits are null, the lifted comparison is false and no pause ends
        /// here.
        /// </summary>
        protected override void OnCompressionWaveChanged(CompressionWave newValue)
        {
            if (SessionData == null || !IsSessionStarted) return;

            newValue.TimeStamp = GetCurrentTimeFromSessionStartTime();
            CompressionWave = newValue;

            if (isInactivityStarted && newValue.Value >= Limits?.CompressionLimits?.MinimumValueForEventDetection)
            {
                isInactivityStarted = false;
            }

            if (HasCompressionInactivity && newValue.Value >= Limits?.CompressionLimits?.MinimumValueForEventDetection)
            {
                HasCompressionInactivity = false;
                
                var model = new InactivityModel { StartTime = CurrentInactivityStartTime, InactivityDuration = CurrentInactivityTimeDuration };

                var inactivity = SessionData.CompressionInactivityData?.FirstOrDefault(p => p.StartTime == CurrentInactivityStartTime);

                if (inactivity == null)
                {
                    SessionData.CompressionInactivityData?.Add(model);
                }
                else
                {
                    inactivity.InactivityDuration = CurrentInactivityTimeDuration;
                }
                AddWavePointToCompressionsChartPath(newValue);
            }
            else if (!HasCompressionInactivity)
            {
                AddWavePointToCompressionsChartPath(newValue);
            }

            base.OnCompressionWaveChanged(newValue);
        }

        /// <summary>
        /// Handles a report of the current pause length in seconds. For a report of 4 s or less
        /// with no open pause, Little firmware opens the pause itself: it back-dates the start by
        /// the reported time and adds a pause area unless a known start lies within 3 seconds. At
        /// 20000 ms elapsed a report of 2 gives 18000; with a stored start of 17500, no area is
        /// added and the start stays 17500.
        /// </summary>
        protected override void OnCompressionInactivityTimeChanged(ushort newValue)
        {
            if (SessionData == null) return;

            if (newValue <= LittleInactivityStartDurationInSec &&
                Manikin.DeviceFirmwareType == DeviceFirmwareType.Little && !HasCompressionInactivity)
            {
                HasCompressionInactivity = true;
                var time = (long) (GetCurrentTimeFromSessionStartTime() - TimeSpan.FromSeconds(newValue).TotalMilliseconds);
                var startTime = time < 0 ? 0 : time;
                if (CurrentInactivityStartTime == -1 || Math.Abs(startTime - CurrentInactivityStartTime) > 3 * 1000)
                {
                    AddPauseAreaOnChart((uint) startTime);
                    CurrentInactivityStartTime = startTime;
                }
            }

            // On every report from a Little manikin, the last compression path is trimmed back to
            // the start of the last pause area.
            if (Manikin.DeviceFirmwareType == DeviceFirmwareType.Little)
            {
                RemoveInactivityWaveCompressionChartPoint();
            }

            // The next compression sample after a pause opens a new path.
            switchToNextCompressionPath = true;

            base.OnCompressionInactivityTimeChanged(newValue);

            // The last pause area is stretched to the reported length and marked good or not by
            // the 10-second rule.
            CurrentInactivityTimeDuration = newValue;
            var lastInactivity = SessionData.PausesAxisData.Areas.LastOrDefault() as PauseAreaModel;
            lastInactivity?.Update(newValue, IsGoodInactivitySec(newValue));
        }

        /// <summary>
        /// Ignores the incoming value and places the pause start 3 seconds before the current
        /// session time, or at 0 when 3 seconds or less have passed: at 12500 ms the start is 9500,
        /// and at 2000 ms it is 0. Only the first report after an inactivity begins adds a pause
        /// area. A strong compression sample or a new session clears isInactivityStarted again.
        /// </summary>
        protected override void OnCompressionInactivityStartTimeChanged(uint newValue)
        {
            if (SessionData == null) return;

            var currentTime = GetCurrentTimeFromSessionStartTime();
            var timeSpan = TimeSpan.FromMilliseconds(currentTime);

            var inactivityStartMs = timeSpan.TotalSeconds > InactivityStartDurationInSec
                ? (int) currentTime - InactivityStartDurationInSec * 1000
                : 0;
            newValue = (uint) inactivityStartMs;

            base.OnCompressionInactivityStartTimeChanged(newValue);

            if (!isInactivityStarted)
            {
                isInactivityStarted = true;
                AddPauseAreaOnChart(newValue);
            }

            // Unlike the pause area, CurrentInactivityStartTime is anchored to the end of the last
            // recorded compression when there is one: StartTime 8000 and TimeToStop 400 give 8450.
            // Without compressions it is the session time minus the warning timeout, so 15000 ms
            // minus 3 s gives 12000.
            if (SessionData.CompressionData.Any())
            {
                var last = SessionData.CompressionData.Last();
                CurrentInactivityStartTime = last.StartTime + last.TimeToStop + ManikinInactivityGapInMilliseconds; // for some reasons there is continious counter for some manikins. This is added to accomodate this case.
            }
            else
            {
                CurrentInactivityStartTime = GetCurrentTimeFromSessionStartTime() == 0
                    ? 0
                    : (long) GetCurrentTimeFromSessionStartTime() -
                      Convert.ToInt64(TimeSpan.FromSeconds(warningFeedbackTimeoutInSeconds).TotalMilliseconds);
            }
        }

        /// <summary>
        /// The base handler runs before the sample is stamped, and the threshold check reads
        /// VentilationWaveValue instead of the sample's own value; AddWavePointToVentilationsChart
        /// then applies its own zero and threshold filter.
        /// </summary>
        protected override void OnVentilationWaveChanged(VentilationWave newValue)
        {
            if (SessionData == null) return;

            base.OnVentilationWaveChanged(newValue);

            newValue.TimeStamp = GetCurrentTimeFromSessionStartTime();
            VentilationWave = newValue;

            if (VentilationWaveValue >= Limits.VentilationLimits.MinimumValueForEventDetection)
            {
                AddWavePointToVentilationsChart(newValue);
            }
        }

        /// <summary>
        /// Records a completed ventilation and reconciles it with the waveform point. Resusci
        /// firmware back-dates the start by InflationTime. With fewer than two buffered samples it
        /// adds a point from the event; otherwise it corrects the height and quality of the
        /// waveform point from the event's peak. Little firmware uses a fixed 1000 ms inflation and
        /// a synthetic wave sample. Other firmware types skip the charts but are still recorded.
        /// </summary>
        protected override void OnVentilationCompleteEventChanged(VentilationCompleteEvent newValue)
        {
            if (SessionData == null) return;

            base.OnVentilationCompleteEventChanged(newValue);

            switch (Manikin.DeviceFirmwareType)
            {
                case DeviceFirmwareType.Resusci:
                    newValue.StartTime = GetCurrentTimeFromSessionStartTime(-newValue.InflationTime);
                    // With fewer than two buffered samples, the waveform branch has not created a
                    // point for this ventilation, so the event supplies the point.
                    if (ventilationWavePointsBuffer.Count() < MinimumVentilationWavePointsToDetect)
                    {
                        ventilationWavePointsBuffer.Clear();
                        switchToNextVentilation = true;
                        AddWavePointToVentilationsChart(newValue);
                        AddPointOnVentilationRateChart(newValue);
                    }
                    else
                    {
                        // When no ventilation point exists yet, this branch leaves the buffer and
                        // the switch flag unchanged.
                        if (SessionData?.VentilationsChartData?.Points?.LastOrDefault() is
                            VentilationPointModel currentEventPoint)
                        {
                            currentEventPoint.Value = ventilationsChartTrendingCalculator.GetRelativePercentagePointPosition(newValue.PeakVolume, true);
                            currentEventPoint.IsGood = IsGoodVentilation(newValue.PeakVolume);

                            ventilationWavePointsBuffer.Clear();
                            switchToNextVentilation = true;
                            AddPointOnVentilationRateChart(newValue);
                        }
                    }

                    break;
                case DeviceFirmwareType.Little:
                    // OnVentilationComplete is lowered while the point is added and raised
                    // afterwards, which keeps the waveform handler from starting new points.
                    OnVentilationComplete = false;
                    VentilationWaveValue = newValue.PeakVolume;
                    // InflationTime is forced to 1000 ms, so the start is placed one second before
                    // now and LastEventStartTime below uses the same second.
                    newValue.InflationTime = 1000;
                    newValue.StartTime = GetCurrentTimeFromSessionStartTime(-newValue.InflationTime);
                    VentilationWave = new VentilationWave
                    {
                        Value = newValue.PeakVolume,
                        TimeStamp = newValue.StartTime
                    };
                    switchToNextVentilation = true;
                    AddWavePointToVentilationsChart(newValue);
                    OnVentilationComplete = true;
                    break;
            }

            VentilationCompleteEvent = newValue;

            LastEventEndTime = DateTime.UtcNow.ConvertToGregorianCalendar();
            LastEventStartTime = LastEventEndTime.AddMilliseconds(-newValue.InflationTime);

            SessionData.VentilationData.Add(new VentilationEventModel(newValue));
        }

        /// <summary>
        /// Stores the scoring on the session data only once the session has a start time; the base
        /// handler is not called.
        /// </summary>
        protected override void OnAdditionalScoreChanged(AdditionalScoring newValue)
        {
            if (SessionData == null || SessionStartTime == default) return;

            SessionData.AdditionalScoring = newValue;
            HasUpdatedAdditionalScore = true;
        }

        /// <summary>
        /// Records a shock only when at least one compression exists. If the last event was already
        /// a shock, only that shock's pre-shock pause is refreshed, so repeated reports while
        /// LastEventType stays ShockDelivered update one record. Otherwise a new shock is added,
        /// with a marker point at height 1 on the compressions chart.
        /// </summary>
        public override void OnAedEventDelivered(byte newValue)
        {
            if (SessionData == null || SessionStartTime == default) return;

            var currentTime = DateTime.UtcNow.ConvertToGregorianCalendar();
            if (SessionData.CompressionData.Any())
            {
                var lastCompressionEvent = SessionData.CompressionData.Last();
                if (LastEventType == TrainingEventType.ShockDelivered)
                {
                    SessionData.ShockData.Last().PreShock = GetPreshockPause(lastCompressionEvent);
                }
                else
                {
                    var shockModel = new ShockEventModel
                    {
                        StartTime = GetCurrentTimeFromSessionStartTime(),
                        PreShock = GetPreshockPause(lastCompressionEvent)
                    };
                    SessionData.ShockData.Add(shockModel);

                    SessionData.CompressionsChartDataToDraw?.Points?.Add(
                        new ChartPoint(SessionStartTime.AddMilliseconds(shockModel.StartTime), 1));
                }
            }

            // Both event times are set to the arrival time because a shock carries no duration
            // here.
            LastEventStartTime = currentTime;
            LastEventEndTime = currentTime;

            base.OnAedEventDelivered(newValue);
        }

        /// <summary>
        /// Time from the end of the given compression to now: at 30000 ms elapsed, a compression
        /// starting at 25000 with TimeToStop 400 gives 4600.
        /// </summary>
        private long GetPreshockPause(CompressionEventModel compressionEvent)
        {
            return Convert.ToInt64((TimeSpan.FromMilliseconds(GetCurrentTimeFromSessionStartTime()) -
                                    TimeSpan.FromMilliseconds(compressionEvent.StartTime + compressionEvent.TimeToStop))
                .TotalMilliseconds);
        }

        /// <summary>
        /// When a session stops during a pause, records the pause from the end of the last
        /// compression to now, in whole seconds. A last end at 40000 ms with 52600 ms elapsed
        /// stores 13 (12.6 rounded); Math.Round rounds halves to even, so 12.5 gives 12. Nothing is
        /// recorded when no pause is open or no compression exists.
        /// </summary>
        private void HandleEndingInactivity()
        {
            if (!HasCompressionInactivity || !SessionData.CompressionData.Any())
            {
                return;
            }

            var lastCompressionEventModel = SessionData.CompressionData.Last();
            var lastCompressionTime = lastCompressionEventModel.StartTime + lastCompressionEventModel.TimeToStop;
            var sessionTimeMs = (DateTime.UtcNow.ConvertToGregorianCalendar() - SessionStartTime).TotalMilliseconds;

            SessionData.CompressionInactivityData.Add(new InactivityModel
            {
                // Round to fix minor issue where all compressions add ~1ms, so if the session is not perfect, the inactivity can become 1 second too short.
                InactivityDuration = (int)Math.Round(TimeSpan.FromMilliseconds(sessionTimeMs - lastCompressionTime).TotalSeconds),
                StartTime = lastCompressionTime
            });
        }

        /// <summary>
        /// After reconnection the last inactivity wave remains on the graph, so we should remove it
        /// </summary>
        private void RemoveInactivityWaveCompressionChartPoint()
        {
             var lastValue = SessionData.CompressionsChartDataToDraw?.Paths?.LastOrDefault()?.Values;
             var lastInactivity = SessionData.PausesAxisData.Areas?.LastOrDefault();

            // Nothing is trimmed without a drawn path or a pause area.
            if (lastValue == null || lastInactivity == null) return;

            var tempPath = new CompressionPathModel();
            // Keeps only the points positioned before the start of the last pause area. TakeWhile
            // stops at the first later point, so points are assumed to be ordered by position. The
            // last path is then replaced with the trimmed copy.
            tempPath.AddRange(lastValue.TakeWhile(x => x.Position < lastInactivity.From));
            // Only the drawn path is replaced: the raw compressions data keeps its points, and
            // CurrentPathPoints now reads the trimmed copy.
            SessionData.CompressionsChartDataToDraw.Paths.RemoveAt(SessionData.CompressionsChartDataToDraw.Paths.Count - 1);
            SessionData.CompressionsChartDataToDraw.Paths.Add(tempPath);
        }

        /// <summary>
        /// When deviceName equals the manikin name, builds the title from firmware type, family
        /// type and manikin name, separated by spaces; a renamed device keeps DeviceName instead.
        /// </summary>
        private string GetManikinTitleForLittle(string deviceName)
        {
            var newTitle = $"{Manikin.DeviceFirmwareType} {Manikin.FamilyType} {Manikin.Name}";
            if (!Manikin.Name.Equals(deviceName))
            {
                newTitle = DeviceName;
            }

            return newTitle;
        }
    }
}
