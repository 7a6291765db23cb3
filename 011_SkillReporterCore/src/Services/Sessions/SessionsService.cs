/*
 * Runs training sessions on manikins that connect over USB or BLE. It passes start, stop and abort
 * requests on to each device. It fills finished session data with scores, improvement tips and
 * device info, and sends end-of-session results to analytics. Event handlers for each device are
 * kept in a dictionary keyed by manikin Id: SubscribeEventsAsync creates them, and they are
 * removed when the messenger reports that a device has disappeared or is disconnecting. Tracking
 * reads Score, SessionStatistic and DeviceInfo, which the score-update methods fill in, so those
 * methods must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Zalrevel.TeamReporter.SummaryVideoLabelCreator;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.DataProcessing;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Hints;

using AutoMapper;

using JsonEvents.CPREvents.DataModel;

using Zalrevel.Ble.CharacteristicAccess;
using Zalrevel.Ble.ServiceDefinitions;
using Zalrevel.Ble.ServiceDefinitions.AedLink;
using Zalrevel.Ble.ServiceDefinitions.Compression;
using Zalrevel.Ble.ServiceDefinitions.Feedback;
using Zalrevel.Ble.ServiceDefinitions.Guideline;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.Ble.ServiceDefinitions.Ventilation;

using Zalrevel.Usb.Messages;
using Zalrevel.Usb.Messages.Replies;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

using Zalrevel.Events.Enums;
using Zalrevel.Events.Models.Common;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;

using MvvmCross.Plugin.Messenger;

using SkillReporter.Core.Models;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using DeviceState = SkillReporter.Core.Models.Devices.DeviceState;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Sessions
{
    /// <summary>
    /// Each call is sent to the device objects themselves, and the per-manikin handler map is the
    /// only state this service keeps between calls.
    /// </summary>
    public class SessionsService : ISessionsService
    {
        private readonly IMapper _mapper;

        private readonly ISettingService _settingService;
        private readonly IManikinsService _manikinsService;
        private readonly IRuntimeValuesService _runtimeValues;
        private readonly IGuidelinesService _guidelinesService;

        /// <summary>
        /// Holds one SubscriptionEventHandler per manikin Id. A repeated SubscribeEventsAsync
        /// returns the stored handler, so device callbacks are wired only once until
        /// UnsubscribeEventsAsync removes the entry.
        /// </summary>
        private readonly Dictionary<string, SubscriptionEventHandler> _subscriptionEventHandlers = new Dictionary<string, SubscriptionEventHandler>();

        public SessionsService(
            IMapper mapper,
            IMvxMessenger mvxMessenger, 
            ISettingService settingService,
            IGuidelinesService guidelinesService, 
            IRuntimeValuesService runtimeValuesService, 
            IManikinsService manikinsService)
        {
            _mapper = mapper;
            _settingService = settingService;
            _runtimeValues = runtimeValuesService;
            _guidelinesService = guidelinesService;
            _manikinsService = manikinsService;
            // A strong reference makes the messenger keep this delegate alive, so device status
            // updates keep arriving for as long as the messenger holds the subscription, even
            // though the token is not stored.
            mvxMessenger.Subscribe<UpdateDeviceStatusMessage>(OnUpdateDeviceStatusMessage, MvxReference.Strong);
        }

        public Task StartSessionAsync(IEnumerable<ManikinDevice> manikins)
        {
            // The compression-only flag comes from the current runtime protocol, not from a
            // parameter, and every device gets addDelay true. All devices start concurrently, and
            // the returned task completes when the last one finishes; if any start faults, the
            // combined task faults.
            return Task.WhenAll(manikins.Select(device => device.StartSessionAsync(true, _runtimeValues.ResuscitationProtocolType == ResuscitationProtocolType.Compressions)));
        }

        public Task StartSessionAsync(ManikinDevice manikin, bool addDelay, bool compressionOnly = false)
        {
            return manikin.StartSessionAsync(addDelay, compressionOnly);
        }

        public Task AutoStartSessionAsync(IEnumerable<ManikinDevice> manikins, bool compressionOnly = false)
        {
            // Auto-start is requested on every device in parallel with addDelay always true. The
            // compression-only flag is passed through unchanged from the caller.
            return Task.WhenAll(manikins.Select(device => device.AutoStartSessionAsync(true, compressionOnly)));
        }

        public Task StopSessionAsync(IEnumerable<ManikinDevice> manikins, bool addDelay)
        {
            // All devices stop concurrently with the same addDelay value; the task finishes only
            // after every device has stopped or faulted.
            return Task.WhenAll(manikins.Select(device => device.StopSessionAsync(addDelay)));
        }

        public Task StopSessionAsync(ManikinDevice manikin, bool addDelay)
        {
            return manikin.StopSessionAsync(addDelay);
        }

        public Task AbortSessionAsync(IEnumerable<ManikinDevice> manikins)
        {
            // Every device aborts in parallel with addDelay fixed to true, unlike the
            // single-device overload where the caller chooses it.
            return Task.WhenAll(manikins.Select(device => device.AbortSessionAsync(true)));
        }

        public Task AbortSessionAsync(ManikinDevice manikin, bool addDelay)
        {
            // A null manikin gives an already completed task instead of throwing.
            return manikin?.AbortSessionAsync(addDelay) ?? Task.CompletedTask;
        }

        public Task UpdateSessionScoreStatisticAsync(IEnumerable<TraningSessionDataModel> sessionData, TimeSpan duration, DateTime startTime)
        {
            // Each session is processed on its own thread-pool task, so several manikins are
            // scored in parallel. Tips are computed after the score update because
            // GetTipForImprovement maps session.Score. DeviceInfo is replaced with a fresh object
            // from the manikins service before the connection type and manikin fields are stamped
            // onto it.
            return Task.WhenAll(sessionData.Select(data => Task.Run(async () =>
            {
                // Unlike UpdateSessionScoreAsync, this variant also passes the pre-ventilation
                // setting and fills the statistic data, not only the score.
                await SessionHelper.UpdatedScoreStatisticDataAsync(data, duration, startTime, _runtimeValues.ConnectioneType, _settingService.HasPreVentilationTurnedOn);
                data.Tips = GetTipForImprovement(data);
                data.DeviceInfo = await _manikinsService.GetDeviceInfoAsync(data.Manikin);
                data.DeviceInfo.DeviceType = _runtimeValues.ConnectioneType;
                data.DeviceInfo.ManikinName = data.Manikin.Name;
                data.DeviceInfo.ManikinType = data.Manikin.ZalrevelDeviceType;
                data.DeviceInfo.FamilyType = data.Manikin.FamilyType;
                data.DeviceInfo.DeviceFirmwareType = data.Manikin.DeviceFirmwareType;
            })));
        }

        /// <summary>
        /// Computes statistics only. No tips or DeviceInfo are set, so a session that goes only
        /// through this method has no DeviceInfo for tracking.
        /// </summary>
        public Task UpdateSessionStatisticAsync(TraningSessionDataModel data, TimeSpan duration, DateTime startTime)
        {
            return SessionHelper.UpdatedStatisticDataAsync(data, duration, startTime, _runtimeValues.ConnectioneType,
                _settingService.HasPreVentilationTurnedOn);
        }

        public async Task UpdateSessionScoreAsync(TraningSessionDataModel data, TimeSpan duration, DateTime startTime)
        {
            // Any failure in the score update or the device info lookup is passed to
            // HandleException and then rethrown, so the caller still sees the error.
            try
            {
                await SessionHelper.UpdatedScoreDataAsync(data, duration, startTime, _runtimeValues.ConnectioneType);

                data.Tips = GetTipForImprovement(data);
                data.DeviceInfo = await this._manikinsService.GetDeviceInfoAsync(data.Manikin);
                data.DeviceInfo.DeviceType = _runtimeValues.ConnectioneType;
                data.DeviceInfo.ManikinName = data.Manikin.Name;
                data.DeviceInfo.ManikinType = data.Manikin.ZalrevelDeviceType;
                data.DeviceInfo.FamilyType = data.Manikin.FamilyType;
                data.DeviceInfo.DeviceFirmwareType = data.Manikin.DeviceFirmwareType;
            }
            catch (Exception e)
            {
                e.HandleException();
                throw;
            }
        }

        public Task TrackSessionStatisticAsync(IEnumerable<TraningSessionDataModel> sessionData)
        {
            // Tracking runs for all sessions at once. TrackSessionResults swallows its own
            // exceptions, so one bad session does not fault the others.
            return Task.WhenAll(sessionData.Select(data => TrackSessionResults(data)));
        }

        /// <summary>
        /// Builds the improvement tips for one session. The session score is mapped to the hint
        /// engine's model, the engine is asked for hints, and only hints with a positive value are
        /// kept. A Good tip is added first when the score reaches 100. Returns null for a null
        /// session or a null mapped score, and otherwise a list, which may be empty.
        /// </summary>
        public IEnumerable<ImprovementTip> GetTipForImprovement(TraningSessionDataModel session)
        {
            if (session == null)
            {
                return null;
            }

            // Maps the device Score into the TipsScore shape expected by DataIngestion; the check
            // below stops the method if the mapping gives null.
            var scoreModel = _mapper.Map<TipsScore>(session.Score);

            if (scoreModel == null)
            {
                return null;
            }

            // When ventilation scored zero, the whole missing part of the total score is charged
            // to one ventilation reduction, so the hint engine points at ventilation. For example,
            // a CPR session with TotalScore 60 gets VentilationCyclesScoreReduction 40, and a
            // Compressions session gets VentilationRateLowScoreReduction 40. Other protocols are
            // left unchanged.
            if (scoreModel.VentilationScore == 0)
            {
                if (session.Protocol == ResuscitationProtocolType.CPR)
                {
                    scoreModel.VentilationCyclesScoreReduction = 100 - scoreModel.TotalScore;
                }
                else if (session.Protocol == ResuscitationProtocolType.Compressions)
                {
                    scoreModel.VentilationRateLowScoreReduction = 100 - scoreModel.TotalScore;
                }
            }

            // The engine's hints are turned into a collection keyed by SKNGHintType, each with a
            // numeric value; the next step reads these as Key and Value.
            var hintsFromLabelCreator = DataIngestion.Default.GetImprovementHint(scoreModel)

                .ToSKNGHintTypeCollection();

            // An empty list, never null, is used when there are no hints, so the Insert below
            // always has a list to work on. Hints whose value is zero or negative are dropped.
            var tips = hintsFromLabelCreator == null || !hintsFromLabelCreator.Any()
                ? Enumerable.Empty<ImprovementTip>().ToList()
                : hintsFromLabelCreator

                    .Where(hint => hint.Value > 0)
                    .Select(hint => new ImprovementTip(session, hint.Key))
                    .ToList();

            // A score of 100 or more puts the Good tip at index 0, ahead of any other tips that
            // are still present.
            if (session.CurrentScore >= 100)
            {
                tips.Insert(0, new ImprovementTip(session, SKNGHintType.Good));
            }

            return tips;
        }

        /// <summary>
        /// Copies the device Scoring fields one by one into the label creator's score model,
        /// matching fields whose names differ (for example CompCyclesScoreReduction goes to
        /// CompressionCyclesScoreReduction). A null input gives an empty ScoreModel, never null, so
        /// callers can pass the result on without checking.
        /// </summary>
        public Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels.IScore GetScoreForVideo(Scoring scoring)
        {
            if (scoring != null)
            {
                return new ScoreModel()
                {
                    TotalScore = scoring.TotalScore,
                    CompressionScore = scoring.CompressionScore,
                    CompressionCyclesScoreReduction = scoring.CompCyclesScoreReduction,
                    CompressionDeepDepthScoreReduction = scoring.CompDeepDepthScoreReduction,
                    CompressionDepthScoreReduction = scoring.CompDepthScoreReduction,
                    CompressionHandPositionScoreReduction = scoring.CompHandPosScoreReduction,
                    CompressionRateHighScoreReduction = scoring.CompRateHighScoreReduction,
                    CompressionRateLowScoreReduction = scoring.CompRateLowScoreReduction,
                    CompressionReleaseScoreReduction = scoring.CompReleaseReductionScore,
                    FlowFractionScoreReduction = scoring.FlowFractionScoreReduction,
                    VentilationScore = scoring.VentilationScore,
                    VentilationCyclesScoreReduction = scoring.VentCyclesScoreReduction,
                    VentilationExcessiveScoreReduction = scoring.VentExcessiveScoreReduction,
                    VentilationRateHighScoreReduction = scoring.VentRateHighScoreReduction,
                    VentilationRateLowScoreReduction = scoring.VentRateLowScoreReduction,
                    VentilationShallowScoreReduction = scoring.VentShallowScoreReduction,
                    VentilationTooFewPreVentsScoreReduction = scoring.PreVentsTooFewScoreReduction,
                    VentilationTooManyPreVentsScoreReduction = scoring.PreVentsTooManyScoreReduction
                };
            }

            return new ScoreModel();
        }

        /// <summary>
        /// Returns the handler already stored for this Id without subscribing again. A new handler
        /// is added to the dictionary before any await, so a second call for the same Id during
        /// setup gets this same handler, even before its subscriptions are complete.
        /// </summary>
        public async Task<SubscriptionEventHandler> SubscribeEventsAsync(ManikinDevice manikin)
        {
            if (_subscriptionEventHandlers.TryGetValue(manikin.Id, out var subscriptionEventHandler))
                return subscriptionEventHandler;

            var newSubscriptionEventHandler = new SubscriptionEventHandler();
            _subscriptionEventHandlers.Add(manikin.Id, newSubscriptionEventHandler);

            // The USB path uses .NET events. Handlers are attached before the wave info read and
            // the wave subscription, so sensor messages and replies sent in answer to these
            // requests already reach the handler.
            if (manikin.UsbDevice != null)
            {
                manikin.UsbDevice.SensorMessageReceived += newSubscriptionEventHandler.OnUsbDeviceSensorMessageReceived;
                manikin.UsbDevice.ReplyReceived += newSubscriptionEventHandler.OnUsbDeviceReplyReceived;

                await manikin.UsbDevice.ReadWaveInfosAsync();

                await manikin.UsbDevice.SubscribeToAllWavesAsync();
            }
            else
            {
                // On BLE, session control changes go to this service's own empty callback; every
                // other characteristic goes to the per-manikin handler. Subscriptions are made one
                // after another, in this order.
                await SessionServiceDefinition.SessionControl.TrySubscribeAsync(manikin.BleDevice, OnSessionControlChanged);
                await CompressionServiceDefinition.CompressionWave.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnCompressionWaveChanged);
                await CompressionServiceDefinition.CompressionCompleteEvent.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnCompressionCompleteEventChanged);
                await CompressionServiceDefinition.CompressionInactivityStartEvent.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnCompressionInactivityStartTimeEvent);
                await FeedbackServiceDefinition.Feedback.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnFeedbackChanged);
                await SessionServiceDefinition.AdditionalScoring.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnAdditionalScoreChanged);
                await CompressionServiceDefinition.CompressionInactivityTime.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnCompressionInactivityTimeChanged);
                await SessionServiceDefinition.Scoring.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnScoringChanged);
                await AedLinkServiceDefinition.AedEvent.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnAedEventDelivered);
                await AedLinkServiceDefinition.EcgRhythm.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnAedEcgRhythmChanged);

                // The OneMl wave characteristic is preferred when the device exposes it, and the
                // plain one is the fallback, so only one of the pair is subscribed. Both members
                // of the pair feed the same handler method.
                if (await VentilationServiceDefinition.VentilationWaveOneMl.HasCharacteristicAsync(manikin.BleDevice))
                {
                    await VentilationServiceDefinition.VentilationWaveOneMl.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnVentilationWaveChanged);
                }
                else
                {
                    await VentilationServiceDefinition.VentilationWave.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnVentilationWaveChanged);
                }

                // The same preference applies to the ventilation complete event: OneMl if present,
                // otherwise the plain characteristic.
                if (await VentilationServiceDefinition.VentilationCompleteEventOneMl.HasCharacteristicAsync(manikin.BleDevice))
                {
                    await VentilationServiceDefinition.VentilationCompleteEventOneMl.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnVentilationCompleteEventChanged);
                }
                else
                {
                    await VentilationServiceDefinition.VentilationCompleteEvent.TrySubscribeAsync(manikin.BleDevice, newSubscriptionEventHandler.OnVentilationCompleteEventChanged);
                }
            }

            return newSubscriptionEventHandler;
        }

        public async Task SetForeignObjectTrainingAsync(IEnumerable<ManikinDevice> manikins, bool isEnable)
        {
            // If even one manikin in the set is on USB, nothing is written to any device,
            // including the BLE ones in the same set.
            if (manikins.Any(m => m.UsbDevice != null)) return;

            foreach (var manikin in manikins)
            {
                // Writes the FocSample protocol flag to each BLE manikin one after another, not in
                // parallel.
                await SessionServiceDefinition.CprProtocol.TryWriteAsync(manikin.BleDevice, CprProtocolEnum.FocSample, isEnable);
            }
        }

        public Task SetMovingAverageScoringAsync(ManikinDevice manikin, bool isEnable)
        {
            // USB manikins are skipped with a completed task; only BLE devices get the
            // moving-average mode write.
            if (manikin.UsbDevice != null) return Task.CompletedTask;

            // The boolean becomes one of the two MovingAverageScoringModeCommand values before it
            // is written to the characteristic.
            var value = isEnable
                ? MovingAverageScoringModeCommand.Moving_Average_On
                : MovingAverageScoringModeCommand.Moving_Average_Off;

            return SessionServiceDefinition.MovingAverageScoring.TryWriteAsync(manikin.BleDevice, value);
        }

        public Task<bool> IsSessionRunningAsync(ManikinDevice manikin)
        {
            return manikin.IsSessionRunningAsync();
        }

        /// <summary>
        /// Removes the manikin's handler entry first, so a later SubscribeEventsAsync builds a
        /// fresh handler. Device callbacks are detached only while the device still reads as
        /// Connected. Any exception during detaching is swallowed, and the entry stays removed.
        /// </summary>
        private async Task UnsubscribeEventsAsync(ManikinDevice manikin)
        {
            if (!_subscriptionEventHandlers.TryGetValue(manikin?.Id, out var eventHandler))
                return;

            _subscriptionEventHandlers.Remove(manikin?.Id);

            // When the device is no longer Connected, the method returns after dropping the entry
            // and leaves the device's event lists and BLE subscriptions as they are.
            if (manikin.State != DeviceState.Connected)
            {
                if (_subscriptionEventHandlers.ContainsKey(manikin.Id))
                    _subscriptionEventHandlers.Remove(manikin.Id);

                return;
            }

            try
            {
                // USB event handlers are detached with the same delegate instances that
                // SubscribeEventsAsync attached, taken from the stored handler.
                if (manikin.UsbDevice != null)
                {
                    manikin.UsbDevice.SensorMessageReceived -= eventHandler.OnUsbDeviceSensorMessageReceived;
                    manikin.UsbDevice.ReplyReceived -= eventHandler.OnUsbDeviceReplyReceived;
                }
                else
                {
                    // Every BLE characteristic is unsubscribed, including both members of each
                    // OneMl and plain pair, because the code does not record which one of the pair
                    // was chosen at subscribe time.
                    await SessionServiceDefinition.SessionControl.TryUnsubscribeAsync(manikin.BleDevice, OnSessionControlChanged);
                    await CompressionServiceDefinition.CompressionWave.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnCompressionWaveChanged);
                    await CompressionServiceDefinition.CompressionCompleteEvent.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnCompressionCompleteEventChanged);
                    await CompressionServiceDefinition.CompressionInactivityTime.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnCompressionInactivityTimeChanged);
                    await CompressionServiceDefinition.CompressionInactivityStartEvent.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnCompressionInactivityStartTimeEvent);
                    await SessionServiceDefinition.AdditionalScoring.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnAdditionalScoreChanged);
                    await FeedbackServiceDefinition.Feedback.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnFeedbackChanged);
                    await VentilationServiceDefinition.VentilationWaveOneMl.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnVentilationWaveChanged);
                    await VentilationServiceDefinition.VentilationWave.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnVentilationWaveChanged);
                    await VentilationServiceDefinition.VentilationCompleteEventOneMl.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnVentilationCompleteEventChanged);
                    await VentilationServiceDefinition.VentilationCompleteEvent.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnVentilationCompleteEventChanged);
                    await AedLinkServiceDefinition.AedEvent.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnAedEventDelivered);
                    await AedLinkServiceDefinition.EcgRhythm.TryUnsubscribeAsync(manikin.BleDevice, eventHandler.OnAedEcgRhythmChanged);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Receives session control notifications subscribed in SubscribeEventsAsync; it takes no
        /// action on them.
        /// </summary>
        private void OnSessionControlChanged(SessionControl newValue)
        {
        }

        /// <summary>
        /// Only ManikinDevice messages in the Disappeared or Disconnecting state start an
        /// unsubscribe. It runs fire-and-forget, so the messenger callback does not wait for it. In
        /// either state UnsubscribeEventsAsync drops the handler entry, and it detaches device
        /// callbacks only if the device reads as Connected by the time it checks.
        /// </summary>
        private void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            if ((message.Device as ManikinDevice) != null &&
                (message.Device.State == DeviceState.Disappeared || message.Device.State == DeviceState.Disconnecting))
            {
                (UnsubscribeEventsAsync(message.Device as ManikinDevice)).Forget();
            }
        }

        /// <summary>
        /// Builds the score, statistics, guideline and settings objects for one finished session
        /// and sends them to analytics with TrackEndSession. Any exception, including a failed
        /// guideline fetch or a missing device entry, is caught here and discarded, so that session
        /// is simply not tracked.
        /// </summary>
        private async Task TrackSessionResults(TraningSessionDataModel sessionData)
        {
            try
            {
                var score = sessionData.Score;

                var sessionStatistic = sessionData.SessionStatistic;

                // The tip engine gets the video score model built from the session score, along
                // with the compression, ventilation and inactivity data and a final argument of 0;
                // only its HintType is used later.
                var tip = SessionCalculations.Default.TipForImprovement(GetScoreForVideo(sessionData.Score),
                    sessionData.CompressionData, sessionData.VentilationData,
                    sessionData.CompressionInactivityData, 0);

                CprTrainingStatistics cprTrainingStatistics = null;

                // Detailed statistics are built only when SessionStatistic exists; otherwise null
                // is sent to analytics in their place.
                if (sessionStatistic != null)
                {
                    // Longest pause is rounded to whole seconds, so 4.6 s becomes 5. Average pause
                    // time is total pause milliseconds divided by the number of pauses, rounded:
                    // 9000 ms over 4 pauses gives 2250. With no pauses it is 0, which avoids
                    // dividing by zero.
                    cprTrainingStatistics = new CprTrainingStatistics()
                    {
                        Ventilations = new CprTrainingStatisticsVentilations
                        {
                            AdequateVolumePercentage = sessionStatistic.SummaryStatisticVentilation
                                ?.VentilationGoodPercent,
                            AverageVentilationsPerCycleCount = sessionStatistic.SummaryStatisticVentilation
                                ?.AverageNumberOfVentilationsPerCycle,
                            AverageVolumeMl = sessionStatistic.SummaryStatisticVentilation
                                ?.AverageVentilationVolume,
                            TooHighVolumePercentage = sessionStatistic.SummaryStatisticVentilation
                                ?.VentilationHighPercent,
                            TooLowVolumePercentage = sessionStatistic.SummaryStatisticVentilation
                                ?.VentilationLowPercent,
                            VentilationCount = sessionData.VentilationData?.Count
                        },
                        Compressions = new CprTrainingStatisticsCompressions
                        {
                            LongestPauseInSeconds = (int)Math.Round(sessionStatistic
                                .SummaryStatisticChestCompressionFraction.LongestPauseDuration.TotalSeconds),
                            AdequateCompressionRatePercentage =
                                sessionStatistic.SummaryStatisticCompression
                                    .AdequateCompressionRatePercentage,
                            AdequateCompressionReleasePercentage =
                                sessionStatistic.SummaryStatisticCompression
                                    .CompressionGoodReleasePercent,
                            AdequateDepthPercentage = sessionStatistic.SummaryStatisticCompression
                                .CompressionGoodDepthPercent,
                            AdequateHandPositionPercentage = sessionStatistic.SummaryStatisticCompression
                                .HandPositionGoodPercent,
                            AverageCompressionRate = sessionStatistic.SummaryStatisticCompression
                                .CompressionRate,
                            AverageCompressionsPerCycleCount = sessionStatistic.SummaryStatisticCompression
                                .AverageNumberOfCompressionsPerCycle,
                            AverageDepthMm = sessionStatistic.SummaryStatisticCompression
                                .CompressionMeanDepth,
                            AveragePauseTimeMs = sessionStatistic.SummaryStatisticChestCompressionFraction
                                    .NumberOfPauses != 0
                                ? (int)Math.Round(sessionStatistic.SummaryStatisticChestCompressionFraction
                                      .PauseDuration.TotalMilliseconds /
                                                  sessionStatistic.SummaryStatisticChestCompressionFraction
                                                      .NumberOfPauses)
                                : 0,
                            CompressionCount = sessionData.CompressionData.Count,
                            CompressionDecompressionRatio = sessionStatistic.SummaryStatisticCompression
                                .CompressionDecompressionRatio,
                            TooDeepDepthPercentage = sessionStatistic.SummaryStatisticCompression
                                .CompressionToDeepPercent,
                            TooFastCompressionRatePercentage = sessionStatistic.SummaryStatisticCompression
                                .CompressionRateToFastPercent,
                            TooShallowDepthPercentage = sessionStatistic.SummaryStatisticCompression
                                .CompressionToShallowPercent,
                            TooSlowCompressionRatePercentage = sessionStatistic.SummaryStatisticCompression
                                .CompressionRateToSlowPercent
                        }
                    };
                }

                // Sets the flow fraction needed to pass: 70 percent for SingleRescuer, 80 percent
                // for any other target.
                var requiredFlowFraction = sessionData.ChestCompressionTarget == ChestCompressionTargetType.SingleRescuer
                    ? 70
                    : 80;

                // A pass needs TotalScore of at least 80 and a flow fraction of at least the
                // required value. A null statistic or fraction makes the lifted comparison false,
                // so the session fails. For example, total 85 with fraction 75 passes for a single
                // rescuer but fails for any other target.
                var cprScore = new CprScore
                {
                    CompressionScorePercentage = score?.CompressionScore,
                    FlowFractionPercentage = sessionStatistic?.SummaryStatisticChestCompressionFraction
                        ?.CompressionFractionPercent,
                    HintForImprovement = tip?.HintType.ToString(),
                    TotalScorePercentage = score?.TotalScore,
                    VentilationScorePercentage = score?.VentilationScore,
                    IsSessionPassed = sessionData.Score.TotalScore >= 80 &&
                                      (sessionStatistic?.SummaryStatisticChestCompressionFraction
                                           ?.CompressionFractionPercent >= requiredFlowFraction)
                };

                // Finds the analytics device entry for this session's manikin: BLE sessions match
                // on the BleDevice reference and USB sessions on the UsbDevice reference.
                var manikins = this._manikinsService.DevicesExtraData;

                DeviceModel manikin;

                // The branch depends on the connection type stamped into DeviceInfo by the
                // score-update methods; BLE sessions also fetch guideline data before tracking.
                if (sessionData.DeviceInfo.DeviceType == ConnectionDeviceType.Ble)
                {
                    manikin = manikins.FirstOrDefault(d => d.Device.BleDevice == sessionData.Manikin.BleDevice);

                    // This guideline object starts from the session's stored limits.
                    // InitializeTrackingBleSessionResults then replaces both nested guideline
                    // objects with limits fetched from the guidelines service and adds the base
                    // guideline and breathing flags.
                    var sessionGuidelines = new TrainingSessionGuidelines
                    {
                        TrainingCompressionGuideline = new TrainingCompressionGuideline
                        {
                            CompressionGuidelineMinDepthMm = sessionData.Limits.CompressionLimits.LowerLimit,
                            CompressionGuidelineMaxDepthMm = sessionData.Limits.CompressionLimits.MaxLimit,
                            CompressionGuidelineMinRateCompPerMinute = sessionData.Limits.CompressionRateLimits.LowerLimit,
                            CompressionGuidelineMaxRateCompPerMinute = sessionData.Limits.CompressionRateLimits.MaxLimit
                        },
                        TrainingVentilationGuideline = new TrainingVentilationGuideline
                        {
                            VentilationGuidelineMinVolumeMl = sessionData.Limits.VentilationLimits.LowerLimit,
                            VentilationGuidelineMaxVolumeMl = sessionData.Limits.VentilationLimits.MaxLimit,
                            VentilationGuidelineMaxRateVentPerMinute = sessionData.Limits.VentilationLimits.MaxLimit,
                            VentilationGuidelineMinRateVentPerMinute = sessionData.Limits.VentilationLimits.LowerLimit
                        }
                    };

                    await InitializeTrackingBleSessionResults(sessionData, sessionGuidelines);
                }
                else
                {
                    manikin = manikins.FirstOrDefault(d => d.Device.UsbDevice == sessionData.Manikin.UsbDevice);
                }

                // Depth units are sent as 1 for inches and 0 otherwise. Hand position counts as
                // active only for Resusci firmware. Moving-average mode is 1 or 0 from the session
                // flag, while feedback, audio alerts and training scoring mode are fixed.
                var settings = new CprSettings()
                {
                    IsTraining5InitialBreathsActive = sessionData.DeviceInfo.PreVentilationGuideline?.PreVentilationUsage ==
                                                      PreVentilationsUsageCommand.AHA_Initial_30_2,
                    UserSelectedCompressionDepthUnits = _settingService.DepthUnits == DepthUnits.Inches ? 1 : 0,
                    IsHandpositionActive =
                        sessionData.Manikin.DeviceFirmwareType == Models.Devices.DeviceFirmwareType.Resusci,
                    MovingAverageScoringMode = sessionData.HasMovingScoring ? 1 : 0,
                    IsTrainingFeedbackActive = true,
                    ScoringMode = ScoringMode.Training,
                    IsVentilationAudioAlertsActive = true
                };

                // The current session id from the manikins service is stored on the matched device
                // entry before tracking, so the analytics event carries it.
                manikin.SessionId = _manikinsService.GetCurrentSessionId(sessionData.Manikin);

                // The participant count sent is 1 for SingleRescuer and 2 for every other target.
                var numberOfParticipants = sessionData.ChestCompressionTarget == ChestCompressionTargetType.SingleRescuer
                    ? 1
                    : 2;

                // Sends one end-session event that combines the device entry, the episode length
                // as an integer, the protocol, the participant count and the built score,
                // statistics and settings objects.
                SkillReporter.Core.Services.Analytics.AnalyticProvider.TrackEndSession(manikin,
                    Convert.ToInt32(sessionData.EpisodeDuration.LengthOfEpisode),
                    sessionData.Protocol, numberOfParticipants, cprScore, cprTrainingStatistics, settings);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the BLE guideline object from limits fetched for the manikin, replacing any
        /// compression and ventilation guideline already set by the caller. Failures are passed to
        /// HandleException and rethrown, and the caller's catch then ends tracking for that
        /// session.
        /// </summary>
        private async Task InitializeTrackingBleSessionResults(TraningSessionDataModel sessionData,
            TrainingSessionGuidelines trainingSessionGuidelines)
        {
            try
            {
                var limits = await _guidelinesService.GetLimitsAsync(sessionData.Manikin);

                // A null GuidelinesDescription leaves the base guideline null; otherwise the
                // organization name is sent in upper case.
                trainingSessionGuidelines.TrainingBaseGuideline =
                    sessionData.DeviceInfo.GuidelinesDescription?.Organization.ToString().ToUpper();
                // Initial breaths count as active only when the pre-ventilation usage is
                // AHA_Initial_30_2, the same check used for the CPR settings.
                trainingSessionGuidelines.IsTraining5InitialBreathsActive =
                    sessionData.DeviceInfo.PreVentilationGuideline?.PreVentilationUsage ==
                    PreVentilationsUsageCommand.AHA_Initial_30_2;
                // The limits store a flag that disables the penalty, so it is inverted here:
                // disabled penalty means the score reduction for too-deep compressions is reported
                // as inactive.
                trainingSessionGuidelines.IsScoreReductionOnToDeepCompressionActive =
                    !limits.DisableScorePenaltyOnToDeep;
                trainingSessionGuidelines.TrainingCompressionGuideline = new TrainingCompressionGuideline
                {
                    CompressionGuidelineMaxDepthMm = limits.CompressionLimits.MaxLimit,
                    CompressionGuidelineMinDepthMm = limits.CompressionLimits.LowerLimit,
                    CompressionGuidelineMaxRateCompPerMinute = limits.CompressionRateLimits.MaxLimit,
                    CompressionGuidelineMinRateCompPerMinute = limits.CompressionRateLimits.LowerLimit
                };
                // Rate guidelines come from the ventilation rate limits, and volume guidelines
                // come from the ventilation volume limits.
                trainingSessionGuidelines.TrainingVentilationGuideline = new TrainingVentilationGuideline
                {
                    VentilationGuidelineMaxVolumeMl = limits.VentilationLimits.MaxLimit,
                    VentilationGuidelineMinVolumeMl = limits.VentilationLimits.LowerLimit,
                    VentilationGuidelineMaxRateVentPerMinute = limits.VentilationRateLimits.MaxLimit,
                    VentilationGuidelineMinRateVentPerMinute = limits.VentilationRateLimits.LowerLimit
                };
            }
            catch (Exception e)
            {
                e.HandleException();
                throw;
            }
        }
    }
}
