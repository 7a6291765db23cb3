/*
 * Keeps the live CPR feedback state for one manikin as bindable properties that a view can show.
 * SubscribeToCharacteristicsAsync attaches handlers to the session service's event source for the
 * manikin. Event-style updates then go straight into the properties: compression and ventilation
 * waves, completed compressions and ventilations, feedback, scoring and AED events. Raw USB sensor
 * messages and replies are first turned into the same event objects and passed to the same
 * handlers. The USB path carries a timestamp taken from the sensor sequence number, a recorded
 * compression start time and a moving average rate from one message to the next.
 * UnsubscribeToCharacteristics detaches the handlers, and SetDefaultData resets the live values.
 */
#region

using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;


using Acr.UserDialogs;
using Zalrevel.Ble.ServiceDefinitions.AedLink;
using Zalrevel.Ble.ServiceDefinitions.Compression;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.Ble.ServiceDefinitions.Ventilation;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.Abstractions;
using Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.Model.Enums;
using Zalrevel.Usb.Messages;
using Zalrevel.Usb.Messages.Replies;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;

#endregion

namespace SkillReporter.Core.Presentation.ViewModels.Base.Items
{
    public class BaseSensorManikinItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Starting value of RateNeedleAnimationTime.
        /// </summary>
        private const int DefaultAnimationTime = 350;
        /// <summary>
        /// Max limit used in the default ventilation limits built by SetDefaultData.
        /// </summary>
        private const int DefaultMaxLimit = 850;

        /// <summary>
        /// Milliseconds. 3000 ms is 3 seconds, the inactivity reading at which the USB path reports
        /// the start of inactivity, and also the amount taken off the current wave timestamp to
        /// date that start.
        /// </summary>
        private const int ManikinInactivityStartTime = 3000;

        /// <summary>
        /// Raised by inactivity events and set from the level of hand-position or
        /// compression-complete feedback; SetDefaultData clears it.
        /// </summary>
        private bool hasCompressionInactivity;
        private TimeSpan compressionInactivityTime;
        private IFeedback compressionWarningFeedback;
        /// <summary>
        /// Current compression depth in whole units; the USB sensor path compares each new reading
        /// against it to skip repeats.
        /// </summary>
        private byte compressionValue;
        private double compressionRateValue;
        private CompressionComplete compressionComplete;

        /// <summary>
        /// Wave timestamp recorded by the last USB compression start reply; used as StartTime of
        /// the next detected compression.
        /// </summary>
        private uint compStartEventTimeStamp;
        /// <summary>
        /// Moving average rate from the last USB rate update. When it is non-zero it replaces the
        /// rate computed from peak-to-peak time, and zero means no average has arrived since the
        /// last reset.
        /// </summary>
        private byte lastCompressionAverageRate;
        private double ventilationWaveValue;
        private bool onVentilationComplete;
        private double ventilationRateValue;
        private VentilationWave ventilationWave;
        /// <summary>
        /// Timestamp of the latest USB sensor message, sequence number times 20 (sequence 50 gives
        /// 1000). Reply handlers use it to date compressions, ventilations and inactivity, and the
        /// inactivity path advances it by one.
        /// </summary>
        private uint lastWaveTimeStamp;
        private LimitsSettingsModel limits;
        private uint rateNeedleAnimationTime = DefaultAnimationTime;
        /// <summary>
        /// Event source returned by the session service; it stays null until a subscription
        /// succeeds, and UnsubscribeToCharacteristics does nothing while it is null.
        /// </summary>
        private SubscriptionEventHandler subscriptionEventHandler;

        private ManikinDevice manikin;
        private string deviceName;
        private Scoring scoring;
        private ResuscitationProtocolType protocol;
        /// <summary>
        /// Guards against subscribing twice; cleared when subscribing fails and on unsubscribe.
        /// </summary>
        private bool isEventsSubscribe;
        private CompressionWave compressionWave;
        private AedEcgRhythm ecgRhythm;
        private bool isMainSessionStarted;
        private TrainingEventType lastEventType;

        public ManikinDevice Manikin
        {
            get => manikin;
            // Also announces Id, IsHandPositionAvailable and IsTooDeepEnabled, because all three
            // are read from the manikin.
            protected set
            {
                if (Equals(manikin, value))
                {
                    return;
                }

                manikin = value;
                RaisePropertyChanged(() => Id);
                RaisePropertyChanged(() => IsHandPositionAvailable);
                RaisePropertyChanged(() => IsTooDeepEnabled);
                RaisePropertyChanged(() => Manikin);
            }
        }

        public string DeviceName
        {
            get => deviceName;
            set
            {
                // Ordinal comparison, so names that differ only by case count as a change.
                if (string.Equals(deviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref deviceName, value);
            }
        }
        /// <summary>
        /// Null when no manikin is set.
        /// </summary>
        public string Id => Manikin?.Id;
        public bool HasCompressionInactivity
        {
            get => hasCompressionInactivity;
            set
            {
                if (hasCompressionInactivity == value)
                {
                    return;
                }

                SetProperty(ref hasCompressionInactivity, value);
            }
        }
        public TimeSpan CompressionInactivityTime
        {
            get => compressionInactivityTime;
            set
            {
                if (TimeSpan.Equals(compressionInactivityTime, value))
                {
                    return;
                }

                SetProperty(ref compressionInactivityTime, value);
            }
        }
        public IFeedback CompressionWarningFeedback
        {
            get => compressionWarningFeedback;
            set
            {
                if (Equals(compressionWarningFeedback, value))
                {
                    return;
                }
                SetProperty(ref compressionWarningFeedback, value);
            }
        }
        public byte CompressionValue
        {
            get => compressionValue;
            set
            {
                if (compressionValue == value)
                {
                    return;
                }
                SetProperty(ref compressionValue, value);
            }
        }
        public double CompressionRateValue
        {
            get => compressionRateValue;
            set
            {
                if (compressionRateValue == value)
                {
                    return;
                }
                SetProperty(ref compressionRateValue, value);
            }
        }
        public virtual CompressionComplete CompressionComplete
        {
            get => compressionComplete;
            set
            {
                if (Equals(compressionComplete, value))
                {
                    return;
                }

                SetProperty(ref compressionComplete, value);
            }
        }
        public virtual CompressionWave CompressionWave
        {
            get => compressionWave;
            set
            {
                if (Equals(compressionWave, value))
                {
                    return;
                }

                // Assigned directly with a manual notification; the Equals check above already
                // skips unchanged values.
                compressionWave = value;
                RaisePropertyChanged(() => CompressionWave);
            }
        }
        public double VentilationWaveValue
        {
            get => ventilationWaveValue;
            set
            {
                if (ventilationWaveValue == value)
                {
                    return;
                }
                SetProperty(ref ventilationWaveValue, value);
            }
        }
        public bool OnVentilationComplete
        {
            get => onVentilationComplete;
            set
            {
                if (onVentilationComplete == value)
                {
                    return;
                }

                SetProperty(ref onVentilationComplete, value);
            }
        }
        public double VentilationRateValue
        {
            get => ventilationRateValue;
            set
            {
                if (ventilationRateValue == value)
                {
                    return;
                }
                SetProperty(ref ventilationRateValue, value);
            }
        }
        public virtual VentilationWave VentilationWave
        {
            get => ventilationWave;
            set
            {
                if (Equals(ventilationWave, value))
                {
                    return;
                }
                SetProperty(ref ventilationWave, value);
            }
        }
        public virtual Scoring Scoring
        {
            get => scoring;
            set
            {
                if (Equals(scoring, value))
                {
                    return;
                }

                SetProperty(ref scoring, value);
            }
        }
        public AedEcgRhythm EcgRhythm
        {
            get => ecgRhythm;
            set
            {
                if (Equals(ecgRhythm, value))
                {
                    return;
                }

                ecgRhythm = value;
                RaisePropertyChanged(() => EcgRhythm);
            }
        }
        /// <summary>
        /// For Little firmware the feedback is offered only on Baby family manikins; for other
        /// firmware only the setting and a compression protocol matter. Example: Little firmware on
        /// a non-Baby manikin gives false even with the setting on.
        /// </summary>
        public bool IsHandPositionAvailable
        {
            get
            {
                if (Manikin?.DeviceFirmwareType == DeviceFirmwareType.Little)
                {
                    return Manikin?.FamilyType == ManikinFamilyType.Baby && SettingsService.HasHandPositionFeedbackTurnOn && IsCompressionsAvailable;
                }
                return SettingsService.HasHandPositionFeedbackTurnOn && IsCompressionsAvailable;
            }
        }
        public uint RateNeedleAnimationTime
        {
            get => rateNeedleAnimationTime;
            set
            {
                if (rateNeedleAnimationTime == value)
                {
                    return;
                }

                rateNeedleAnimationTime = value;
                RaisePropertyChanged(() => RateNeedleAnimationTime);
            }
        }

        /// <summary>
        /// True only when exactly one manikin was connected when this item was built.
        /// </summary>
        public bool IsManikinSingle => CountConnectedItems == 1;

        /// <summary>
        /// Counted once in the constructor for the current connection type and not refreshed later.
        /// </summary>
        public int CountConnectedItems { get; }

        public virtual LimitsSettingsModel Limits
        {
            get => limits;
            set
            {
                if (Equals(limits, value))
                {
                    return;
                }

                SetProperty(ref limits, value);
            }
        }

        public ResuscitationProtocolType Protocol
        {
            get => protocol;
            set
            {
                if (protocol == value)
                {
                    return;
                }

                // The availability properties are derived from the protocol, so they are announced
                // again after it changes.
                if (SetProperty(ref protocol, value))
                {
                    RaisePropertyChanged(() => IsCompressionsAvailable);
                    RaisePropertyChanged(() => IsVentilationStackAvailable);
                    RaisePropertyChanged(() => IsVentilation);
                    RaisePropertyChanged(() => IsHandPositionAvailable);
                }
            }
        }

        /// <summary>
        /// Compressions are shown for CPR, Compressions and HPCPR, and ventilations for CPR,
        /// Ventilations and HPCPR, so CPR and HPCPR show both stacks.
        /// </summary>
        public bool IsCompressionsAvailable => Protocol == ResuscitationProtocolType.CPR
                                               || Protocol == ResuscitationProtocolType.Compressions
                                               || Protocol == ResuscitationProtocolType.HPCPR;
        public bool IsVentilationStackAvailable => Protocol == ResuscitationProtocolType.CPR
                                                   || Protocol == ResuscitationProtocolType.Ventilations
                                                   || Protocol == ResuscitationProtocolType.HPCPR;
        /// <summary>
        /// False only for Little firmware. It reads Manikin without a null check, so a manikin must
        /// be set.
        /// </summary>
        public bool IsTooDeepEnabled => !(Manikin.DeviceFirmwareType == DeviceFirmwareType.Little);
        public bool IsVentilation => Protocol == ResuscitationProtocolType.Ventilations;

        public bool IsMainSessionStarted
        {
            get => isMainSessionStarted;
            set
            {
                if (isMainSessionStarted == value)
                {
                    return;
                }

                isMainSessionStarted = value;
                RaisePropertyChanged(() => IsMainSessionStarted);
            }
        }

        public bool IsDevicePhone => DeviceInfo.Idiom == DeviceIdiom.Phone;

        public TrainingEventType LastEventType
        {
            get => lastEventType;
            // Private setter: only the AED, compression-complete and ventilation-complete handlers
            // change it.
            private set
            {
                if (lastEventType == value)
                {
                    return;
                }

                lastEventType = value;
                RaisePropertyChanged(() => LastEventType);
            }
        }
        protected IRuntimeValuesService RuntimeValues { get; }
        protected ISettingService SettingsService { get; }
        protected ISessionsService SessionsService { get; }
        protected IManikinsService ManikinsService { get; }

        /// <summary>
        /// The manikin must be non-null because its Name is read straight away. The services are
        /// stored before CountConnectedItems queries the manikins service.
        /// </summary>
        public BaseSensorManikinItemViewModel(ManikinDevice manikin, ISettingService settingService, IRuntimeValuesService runtimeValues,
            ISessionsService sessionsService, IManikinsService manikinsService)
        {
            Manikin = manikin;
            SettingsService = settingService;
            RuntimeValues = runtimeValues;
            SessionsService = sessionsService;
            ManikinsService = manikinsService;
            DeviceName = Manikin.Name;

            CountConnectedItems = ManikinsService.GetConnectedManikins(RuntimeValues.ConnectioneType).Count();
        }

        /// <summary>
        /// Attaches each handler to the session's event source; returns at once if already
        /// subscribed or if a subscription is still in progress.
        /// </summary>
        public async Task SubscribeToCharacteristicsAsync()
        {
            if (isEventsSubscribe)
            {
                return;
            }

            try
            {
                // The flag is set before the await, so a second call made while subscription is
                // still pending returns early instead of subscribing twice. It is reset if
                // subscribing throws, so a later call can try again.
                isEventsSubscribe = true;
                subscriptionEventHandler = await SessionsService.SubscribeEventsAsync(Manikin);
                // Little firmware gets the clamping wrapper instead of the plain wave handler.
                // UnsubscribeToCharacteristics chooses the same way, so removal matches only while
                // the firmware type is unchanged.
                subscriptionEventHandler.CompressionWaveChanged +=
                    Manikin.DeviceFirmwareType == DeviceFirmwareType.Little ? OnCompressionWaveChangedForLittles : OnCompressionWaveChanged;
                subscriptionEventHandler.CompressionCompleteEventChanged += OnCompressionCompleteEventChanged;
                subscriptionEventHandler.CompressionInactivityTimeChanged += OnCompressionInactivityTimeChanged;
                subscriptionEventHandler.CompressionInactivityStartTimeChanged += OnCompressionInactivityStartTimeChanged;
                subscriptionEventHandler.AdditionalScoreChanged += OnAdditionalScoreChanged;
                subscriptionEventHandler.FeedbackChanged += OnFeedbackChanged;
                subscriptionEventHandler.VentilationWaveChanged += OnVentilationWaveChanged;
                subscriptionEventHandler.VentilationCompleteEventChanged += OnVentilationCompleteEventChanged;
                subscriptionEventHandler.UsbDeviceSensorMessageReceived += OnUsbDeviceSensorMessageReceived;
                subscriptionEventHandler.UsbDeviceReplyReceived += OnUsbDeviceReplyReceived;
                subscriptionEventHandler.ScoringChanged += OnScoringChanged;
                subscriptionEventHandler.AedEventDelivered += OnAedEventDelivered;
                subscriptionEventHandler.AedEcgRhythmChanged += OnAedEcgRhythmChanged;
            }
            catch (Exception ex)
            {
                isEventsSubscribe = false;
                // The exception is passed to HandleException and not rethrown to the caller.
                ex.HandleException();
            }
        }

        /// <summary>
        /// Detaches each handler attached in SubscribeToCharacteristicsAsync and clears the
        /// subscription flag, so a later subscribe attaches again. The event source reference is
        /// kept.
        /// </summary>
        public virtual void UnsubscribeToCharacteristics()
        {
            if (subscriptionEventHandler == null)
            {
                return;
            }

            isEventsSubscribe = false;
            subscriptionEventHandler.CompressionWaveChanged -=
                Manikin.DeviceFirmwareType == DeviceFirmwareType.Little ? OnCompressionWaveChangedForLittles : OnCompressionWaveChanged;
            subscriptionEventHandler.CompressionCompleteEventChanged -= OnCompressionCompleteEventChanged;
            subscriptionEventHandler.CompressionInactivityTimeChanged -= OnCompressionInactivityTimeChanged;
            subscriptionEventHandler.CompressionInactivityStartTimeChanged -= OnCompressionInactivityStartTimeChanged;
            subscriptionEventHandler.AdditionalScoreChanged -= OnAdditionalScoreChanged;
            subscriptionEventHandler.FeedbackChanged -= OnFeedbackChanged;
            subscriptionEventHandler.VentilationWaveChanged -= OnVentilationWaveChanged;
            subscriptionEventHandler.VentilationCompleteEventChanged -= OnVentilationCompleteEventChanged;
            subscriptionEventHandler.UsbDeviceSensorMessageReceived -= OnUsbDeviceSensorMessageReceived;
            subscriptionEventHandler.UsbDeviceReplyReceived -= OnUsbDeviceReplyReceived;
            subscriptionEventHandler.ScoringChanged -= OnScoringChanged;
            subscriptionEventHandler.AedEventDelivered -= OnAedEventDelivered;
            subscriptionEventHandler.AedEcgRhythmChanged -= OnAedEcgRhythmChanged;
        }

        /// <summary>
        /// The delivered byte is not read; any AED delivery event records a shock as the last
        /// event.
        /// </summary>
        public virtual void OnAedEventDelivered(byte newValue)
        {
            LastEventType = TrainingEventType.ShockDelivered;
        }

        /// <summary>
        /// Resets the live readings to their idle values and clears the USB path's timestamps and
        /// average rate, so the next USB rate comes from peak-to-peak time again.
        /// </summary>
        protected virtual void SetDefaultData()
        {
            CompressionWarningFeedback = null;
            CompressionValue = 0;
            CompressionComplete = null;

            HasCompressionInactivity = false;
            CompressionRateValue = 0;

            lastWaveTimeStamp = 0;
            compStartEventTimeStamp = 0;
            lastCompressionAverageRate = 0;

            VentilationRateValue = 0;
            VentilationWaveValue = 0;
            OnVentilationComplete = false;

            // Limits are created only when none exist: ventilation limits of 400 to 700 with max
            // 850 and no compression limits. Limits set earlier are kept.
            Limits ??= new LimitsSettingsModel
            {
                VentilationLimits = new Limits
                {
                    LowerLimit = 400,
                    UpperLimit = 700,
                    MaxLimit = DefaultMaxLimit
                }
            };

            CompressionInactivityTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Shared end point for event and USB compression waves. It stores the whole wave and its
        /// value, and the sensor handler's change check reads that value.
        /// </summary>
        protected virtual void OnCompressionWaveChanged(CompressionWave newValue)
        {
            CompressionWave = newValue;
            CompressionValue = newValue.Value;
        }

        /// <summary>
        /// Only depth and incomplete release are copied to the displayed result. The rate goes to
        /// CompressionRateValue, and the other fields of the event are not used here.
        /// </summary>
        protected virtual void OnCompressionCompleteEventChanged(CompressionCompleteEvent newValue)
        {
            CompressionComplete = new CompressionComplete
            {
                MaxCompressionDepth = newValue.MaxCompressionDepth,
                IncompleteRelease = newValue.IncompleteRelease
            };

            CompressionRateValue = newValue.CompressionRate;
            LastEventType = TrainingEventType.Compression;
        }

        /// <summary>
        /// Marks inactivity, drops the displayed rate to zero and shows the elapsed time; for
        /// example, 7 gives 00:00:07.
        /// </summary>
        protected virtual void OnCompressionInactivityTimeChanged(ushort newValue)
        {
            HasCompressionInactivity = true;
            CompressionRateValue = 0;
            CompressionInactivityTime = TimeSpan.FromSeconds(newValue);
        }

        /// <summary>
        /// The start time value is not read; only the inactivity flag is raised.
        /// </summary>
        protected virtual void OnCompressionInactivityStartTimeChanged(uint newValue)
        {
            HasCompressionInactivity = true;
        }

        /// <summary>
        /// Completion is cleared once the wave rises above the previous value, which is taken as
        /// the start of a new breath. The check runs before VentilationWaveValue is overwritten, so
        /// it compares against the old value. Example: complete at 300, then 310 clears it, while
        /// 290 would not.
        /// </summary>
        protected virtual void OnVentilationWaveChanged(VentilationWave newValue)
        {
            if (OnVentilationComplete && newValue.Value > VentilationWaveValue)
            {
                OnVentilationComplete = false;
            }

            VentilationWaveValue = newValue.Value;
            VentilationWave = newValue;
        }

        /// <summary>
        /// Sets the completion flag that OnVentilationWaveChanged clears when the wave rises again,
        /// and shows the rate.
        /// </summary>
        protected virtual void OnVentilationCompleteEventChanged(VentilationCompleteEvent newValue)
        {
            if (!OnVentilationComplete)
            {
                OnVentilationComplete = true;
            }

            VentilationRateValue = newValue.VentilationRate;
            LastEventType = TrainingEventType.Ventilation;
        }

        /// <summary>
        /// Empty hook; subclasses that use the additional score override it.
        /// </summary>
        protected virtual void OnAdditionalScoreChanged(AdditionalScoring newValue)
        {
        }

        protected virtual void OnScoringChanged(Scoring scoring)
        {
            Scoring = scoring;
        }

        private void OnAedEcgRhythmChanged(AedEcgRhythm newValue)
        {
            EcgRhythm = newValue;
        }

        /// <summary>
        /// Maps event feedback onto the compression stack: released, off and too deep become
        /// HandsReleased, HandsOff and HandsMoreGentle. Hand position and compression complete set
        /// no stack feedback and instead set HasCompressionInactivity from whether the level is
        /// non-zero. The model with its level is published in every case, unmapped types included.
        /// </summary>
        private void OnFeedbackChanged(Zalrevel.Ble.ServiceDefinitions.Feedback.Feedback newValue)
        {
            var compressionFeedbackModel = new CompressionFeedbackModel
            {
                FeedbackLevel = newValue.FeedbackLevel
            };

            switch (newValue.FeedbackType)
            {
                case Zalrevel.Ble.ServiceDefinitions.FeedbackType.HandsReleased:
                    compressionFeedbackModel.CompressionStackFeedback = CompressionStackFeedback.HandsReleased;
                    break;

                case Zalrevel.Ble.ServiceDefinitions.FeedbackType.HandsOff:
                    compressionFeedbackModel.CompressionStackFeedback = CompressionStackFeedback.HandsOff;
                    break;

                case Zalrevel.Ble.ServiceDefinitions.FeedbackType.HandsTooDeep:
                    compressionFeedbackModel.CompressionStackFeedback = CompressionStackFeedback.HandsMoreGentle;
                    break;

                case Zalrevel.Ble.ServiceDefinitions.FeedbackType.IncorrectHandPosition:
                case Zalrevel.Ble.ServiceDefinitions.FeedbackType.CompressionComplete:
                    HasCompressionInactivity = newValue.FeedbackLevel != 0;
                    break;
            }

            CompressionWarningFeedback = compressionFeedbackModel;
        }

        /// <summary>
        /// Turns USB replies into the same event objects the event path uses, relying on
        /// lastWaveTimeStamp from the sensor messages for timing. Reply types not listed here are
        /// ignored.
        /// </summary>
        private void OnUsbDeviceReplyReceived(ReplyMessage message)
        {
            switch (message)
            {
                // Feedback enabled maps to level 1 and disabled to 0. Rate, too shallow and
                // incomplete recoil map to HandsReleased, HandsOff and HandsMoreGentle, and other
                // parameters leave the stack feedback unset.
                case RplCprFeedbackLevel2Ev rplCrpFeedbackLevel2Ev:
                    {
                        var compressionFeedbackModel = new CompressionFeedbackModel
                        {
                            FeedbackLevel = rplCrpFeedbackLevel2Ev.FeedbackEnabled ? 1 : 0
                        };

                        switch (rplCrpFeedbackLevel2Ev.Level2Parameter)
                        {
                            case CprFeedbackLevel2.CompressionRate:
                                compressionFeedbackModel.CompressionStackFeedback = CompressionStackFeedback.HandsReleased;
                                break;

                            case CprFeedbackLevel2.CompressionTooShallow:
                                compressionFeedbackModel.CompressionStackFeedback = CompressionStackFeedback.HandsOff;
                                break;

                            case CprFeedbackLevel2.IncompleteRecoil:
                                compressionFeedbackModel.CompressionStackFeedback = CompressionStackFeedback.HandsMoreGentle;
                                break;
                        }

                        CompressionWarningFeedback = compressionFeedbackModel;
                        break;
                    }

                // Readings of -1 and 0 are ignored, so they neither show inactivity nor push a
                // zero wave.
                case RplCompInactivityTime rplCompInactivityTime:
                    {
                        if (rplCompInactivityTime.CompressionInactivityTimeSeconds == -1
                            || rplCompInactivityTime.CompressionInactivityTimeSeconds == 0)
                        {
                            return;
                        }

                        // When inactivity is not yet shown and the reading is exactly 3 seconds,
                        // the start is reported as 3000 before the current timestamp; for example,
                        // 12000 gives 9000.
                        if (!HasCompressionInactivity)
                        {
                            if (rplCompInactivityTime.CompressionInactivityTimeSeconds ==
                                TimeSpan.FromMilliseconds(ManikinInactivityStartTime).TotalSeconds)
                            {
                                OnCompressionInactivityStartTimeChanged(lastWaveTimeStamp - ManikinInactivityStartTime);
                            }
                        }

                        // The elapsed seconds are then shown, and a zero-depth wave is pushed so
                        // the compression display drops to rest. The shared timestamp is bumped by
                        // one so this wave has a time of its own.
                        OnCompressionInactivityTimeChanged((ushort)rplCompInactivityTime.CompressionInactivityTimeSeconds);

                        OnCompressionWaveChanged(new CompressionWave
                        {
                            TimeStamp = lastWaveTimeStamp += 1,
                            Value = 0
                        });
                        break;
                    }

                // Hand position counts as incorrect when OverTop or IncompleteRelease is flagged
                // or no flag is set at all; otherwise it counts as correct.
                case RplCompDetectEv rplCompDetectEv:
                    {
                        // Depths arrive in hundredths and are divided by 100 (5400 gives 54). Time
                        // to stop is start-to-peak plus peak-to-end (200 + 250 gives 450). The
                        // rate is one minute over the previous peak-to-peak time (500 ms gives 120
                        // per minute).
                        var compressionCompleteEvent = new CompressionCompleteEvent
                        {
                            StartTime = compStartEventTimeStamp,
                            TimeToPeak = rplCompDetectEv.Start2PeakTime,
                            ReleaseDepth = (byte)(rplCompDetectEv.ReleaseDepth / 100),
                            HandPosition = rplCompDetectEv.CompressionDetectedStatusFlag.HasFlag(CompressionDetectedStatusFlag.OverTop)
                                           || rplCompDetectEv.CompressionDetectedStatusFlag.HasFlag(
                                               CompressionDetectedStatusFlag.IncompleteRelease)
                                           || rplCompDetectEv.CompressionDetectedStatusFlag == 0
                                               ? Zalrevel.Ble.ServiceDefinitions.HandPosition.Incorrect
                                               : Zalrevel.Ble.ServiceDefinitions.HandPosition.Correct,
                            IncompleteRelease = rplCompDetectEv.CompressionDetectedStatusFlag
                                .HasFlag(CompressionDetectedStatusFlag.IncompleteRelease),
                            TimeToStop = (ushort)(rplCompDetectEv.Start2PeakTime + rplCompDetectEv.Peak2EndTime),
                            MaxCompressionDepth = (byte)(rplCompDetectEv.PeekDepth / 100),
                            CompressionRate =
                                (byte)Math.Round(TimeSpan.FromMinutes(1).TotalMilliseconds / rplCompDetectEv.PrevPeak2PeakTime)
                        };

                        // A non-zero moving average from the last rate update takes precedence
                        // over the rate from a single peak-to-peak time.
                        if (lastCompressionAverageRate != 0)
                        {
                            compressionCompleteEvent.CompressionRate = lastCompressionAverageRate;
                        }

                        OnCompressionCompleteEventChanged(compressionCompleteEvent);

                        break;
                    }

                // Dates the start of the next detected compression with the current wave
                // timestamp.
                case RplCompStartEv rplCompStartEv:
                    compStartEventTimeStamp = lastWaveTimeStamp;
                    break;

                case RplCompRateUpdate rplCompRateUpdate:
                    lastCompressionAverageRate = rplCompRateUpdate.MovingAverageCompressionRate;
                    break;

                case RplVentDetectEv rplVentDetectEv:
                    {
                        // The start time is dated back from the current timestamp by the inflation
                        // time (10000 - 800 gives 9200). The rate is one minute over the previous
                        // peak-to-peak time, as for compressions.
                        var ventilationCompleteEvent = new VentilationCompleteEvent
                        {
                            InflationTime = rplVentDetectEv.Start2PeakTime,
                            PeakVolume = rplVentDetectEv.PeakVolume,
                            StartTime = lastWaveTimeStamp - rplVentDetectEv.Start2PeakTime,
                            VentilationRate =
                                (byte)Math.Round(TimeSpan.FromMinutes(1).TotalMilliseconds / rplVentDetectEv.PrevPeak2PeakTime)
                        };
                        OnVentilationCompleteEventChanged(ventilationCompleteEvent);
                        break;
                    }
            }
        }

        /// <summary>
        /// Each sensor message sets the shared timestamp from its sequence number and turns depth
        /// into whole units by taking the magnitude and dividing by 100; for example, -4523 gives
        /// 45. Wave handlers run only when a value differs from the one already shown.
        /// </summary>
        private void OnUsbDeviceSensorMessageReceived(SensorMessage message)
        {
            lastWaveTimeStamp = (uint)message.SequenceNumber * 20;
            var wave = (byte)(Math.Abs(message.AbsoluteDepthWave.Value) / 100);
            var ventilationWave = message.VentWave.Value;

            if (wave != CompressionValue)
            {
                OnCompressionWaveChanged(new CompressionWave
                {
                    TimeStamp = lastWaveTimeStamp,
                    Value = wave
                });
            }

            // While no ventilation wave has been shown, VentilationWave is null, so the comparison
            // is unequal and the first reading is always passed on.
            if (ventilationWave != VentilationWave?.Value)
            {
                OnVentilationWaveChanged(new VentilationWave
                {
                    TimeStamp = lastWaveTimeStamp,
                    Value = ventilationWave
                });
            }
        }

        /// <summary>
        /// Clamps wave values above the compression upper limit to that limit before the normal
        /// handler runs, and changes the incoming object itself; for example, 72 with a limit of 60
        /// becomes 60. With no compression limits, as in the default limits, values pass through
        /// unchanged.
        /// </summary>
        private void OnCompressionWaveChangedForLittles(CompressionWave newValue)
        {
            if (Limits?.CompressionLimits != null && newValue.Value > Limits.CompressionLimits.UpperLimit)
            {
                newValue.Value = Convert.ToByte(Limits.CompressionLimits.UpperLimit);
            }

            OnCompressionWaveChanged(newValue);
        }
    }
}
