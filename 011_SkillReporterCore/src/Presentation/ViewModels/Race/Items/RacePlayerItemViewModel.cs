/*
 * Drives one racer's manikin through a race: it prepares the device session, starts and stops it,
 * and turns incoming scores into ambulance movement. InitializeSessionAsync has to run before
 * StartSessionAsync, because it creates Player.SessionData, which the start, stop and event
 * handlers read. Scores arrive through OnScoringChanged and update TotalScore and a timestamp.
 * UpdateScore, called by the owner and once on the first score, samples the current Scoring into
 * ScoreCollection and moves the ambulance. StopSessionAsync averages those samples into the
 * session result and marks the player finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JsonEvents;
using Zalrevel.Ble.ServiceDefinitions.Compression;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.Ble.ServiceDefinitions.Ventilation;
using MvvmCross.Commands;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Presentation.ViewModels.Race.Items
{
    public class RacePlayerItemViewModel : BaseSensorManikinItemViewModel
    {
        /// <summary>
        /// Milliseconds without a new score after which UpdateScore treats the player as idle and
        /// sends zero movement.
        /// </summary>
        private const int IdleTime = 2000;
        private readonly ISessionsService sessionsService;
        private readonly ISettingService settingService;
        private readonly IGuidelinesService guidelinesService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private bool isFinished;
        private double totalScore;
        private bool isSessionStarted;
        /// <summary>
        /// UTC start time, converted to the Gregorian calendar and passed to the score statistic
        /// update when the session stops.
        /// </summary>
        private DateTime startSessionTime;
        /// <summary>
        /// Set by the first score received while running, so that score moves the ambulance
        /// immediately. Nothing in this class clears it.
        /// </summary>
        private bool isFirstScoreReceived;
        /// <summary>
        /// Local time of the latest score, or of the session start. UpdateScore compares the
        /// current time against it.
        /// </summary>
        private DateTime lastScoreTime;
        /// <summary>
        /// Callback that receives either the current TotalScore or zero when the player is idle.
        /// </summary>
        private Action<double> ambulanceMovement;

        public event EventHandler<PlayerFinishedEventArgs> PlayerFinished;
        public event EventHandler<bool> SessionStarted;
        public event EventHandler DeviceDisconnected;
        public Action<double> AmbulanceMovement
        {
            get { return ambulanceMovement; }
            set
            {
                if (Equals(ambulanceMovement, value))
                {
                    return;
                }

                ambulanceMovement = value;
                RaisePropertyChanged(nameof(AmbulanceMovement));
            }
        }

        public RacePlayer Player { get; }
        public uint Index => Player.Index;
        public string ManikinName => Player.Manikin?.Name;

        /// <summary>
        /// SetProperty only reports a change here, so PlayerFinished fires on both transitions,
        /// including the reset to false in StartSessionAsync. IsRunning is re-raised because it
        /// depends on this flag.
        /// </summary>
        public bool IsFinished
        {
            get => isFinished;
            set
            {
                if (isFinished == value)
                {
                    return;
                }

                if (SetProperty(ref isFinished, value))
                {
                    PlayerFinished?.Invoke(this, new PlayerFinishedEventArgs(Index));
                }

                RaisePropertyChanged(nameof(IsRunning));
            }
        }

        /// <summary>
        /// Each change is mirrored into Player.Score. It holds a whole number from OnScoringChanged
        /// while running, and the averaged value after CalculateAverageScore.
        /// </summary>
        public double TotalScore
        {
            get => totalScore;
            set
            {
                if (totalScore == value)
                {
                    return;
                }

                if (SetProperty(ref totalScore, value))
                {
                    Player.Score = value;
                }
            }
        }

        /// <summary>
        /// Subscribers to SessionStarted get true when the device session starts and false when
        /// StopSessionAsync ends, whether or not the stop succeeded.
        /// </summary>
        public bool IsSessionStarted
        {
            get => isSessionStarted;
            set
            {
                if (isSessionStarted == value)
                {
                    return;
                }

                isSessionStarted = value;
                RaisePropertyChanged(nameof(IsRunning));
                RaisePropertyChanged(nameof(IsSessionStarted));
                SessionStarted?.Invoke(this, IsSessionStarted);
            }
        }

        /// <summary>
        /// Gates scoring: OnScoringChanged and UpdateScore do nothing outside the window between
        /// start and finish.
        /// </summary>
        public bool IsRunning => IsSessionStarted && !IsFinished;
        private IList<Scoring> scoreCollection = new List<Scoring>();

        public IList<Scoring> ScoreCollection
        {
            get { return scoreCollection; }
            set
            {
                if (Equals(scoreCollection, value))
                {
                    return;
                }

                scoreCollection = value;
                RaisePropertyChanged(nameof(ScoreCollection));
            }
        }

        public TimeSpan RaceDuration => runtimeValuesService.SessionTimeType.GetTime();
        /// <summary>
        /// Both Disappeared and Available count as out of the race, so init, start and stop skip
        /// such a manikin.
        /// </summary>
        public bool IsDisappeared =>  Player.Manikin.State == DeviceState.Disappeared || Player.Manikin.State == DeviceState.Available;

        public RacePlayerItemViewModel(
            RacePlayer player,
            ISessionsService sessionsService,
            ISettingService settingService,
            IGuidelinesService guidelinesService,
            IRuntimeValuesService runtimeValuesService,
            IManikinsService manikinsService)
            : base(player.Manikin, settingService, runtimeValuesService, sessionsService, manikinsService)
        {
            this.sessionsService = sessionsService;
            this.settingService = settingService;
            this.guidelinesService = guidelinesService;
            this.runtimeValuesService = runtimeValuesService;
            Player = player;
        }

        /// <summary>
        /// A disappeared manikin returns before SessionData is created. Any failure is logged and
        /// swallowed, which can leave the device partly configured. Limits come last so they can be
        /// copied into the SessionData built first.
        /// </summary>
        public async Task InitializeSessionAsync(ResuscitationProtocolType protocol)
        {
            if (IsDisappeared)
            {
                return;
            }

            try
            {
                // Initialize session props
                Player.SessionData = new TraningSessionDataModel
                {
                    Title = DeviceName,
                    Protocol = protocol,
                    ChestCompressionTarget = SettingsService.ChestCompressionTarget,
                    Manikin = Manikin,
                    IsHandPositionAvailable = IsHandPositionAvailable,
                    HasHandPositionFeedbackTurnOn = SettingsService.HasHandPositionFeedbackTurnOn,
                    HasTooDeepCompressionsTurnOn = SettingsService.GetSettingsDataByDeviceType<bool>(Manikin, nameof(Models.Devices.Manikins.ManikinSettingData.HasTooDeepCompressionsTurnOn)),
                    Guideline = GuidelineType.Aha,
                    HasMovingScoring = true,
                };

                // Subscribe to characteristics
                await SubscribeToCharacteristicsAsync();

                // Intialize protocol
                await InitializeProtocolAsync(protocol);

                // Initialize guideline
                await guidelinesService.SetGuidelineAsync(Manikin, GuidelineType.Aha);

                // Initialize hand position and pre ventilation
                await guidelinesService.SetHandPositionAndPreVentilation(Manikin, false, false);

                // Initialize session limits
                await InitializeLimits();
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
        }

        /// <summary>
        /// The reset runs before the disappearance check, so even an absent player begins the race
        /// with zero score and no samples.
        /// </summary>
        public async Task StartSessionAsync()
        {
            // Initialize session props
            TotalScore = 0;
            IsFinished = false;
            ScoreCollection.Clear();
            Scoring = null;

            try
            {
                if (IsDisappeared)
                {
                    return;
                }

                // Moving average scoring is enabled before the start and switched off again in
                // StopSessionAsync.
                await sessionsService.SetMovingAverageScoringAsync(Manikin, true);

                // Start
                await sessionsService.StartSessionAsync(Manikin, true, Player.SessionData.Protocol == ResuscitationProtocolType.Compressions);
                startSessionTime = DateTime.UtcNow.ConvertToGregorianCalendar();
                IsSessionStarted = true;
                // Seeds the idle timer at start; the last race's score was cleared above, so only
                // this race's scores are sampled.
                lastScoreTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
        }

        /// <summary>
        /// The finally block marks the player stopped and finished even when the manikin has
        /// disappeared or a call throws. IsSessionStarted drops first, so IsRunning is already
        /// false when PlayerFinished fires.
        /// </summary>
        public async Task StopSessionAsync(TimeSpan duration)
        {
            try
            {
                if (IsDisappeared)
                {
                    return;
                }

                await sessionsService.StopSessionAsync(Manikin, true);

                // The statistic update and score averaging happen only when the session recorded
                // results.
                if (Player.SessionData.HasResults())
                {
                    // Update session data
                    await sessionsService.UpdateSessionScoreStatisticAsync(new[] { Player.SessionData }, duration, startSessionTime);

                    CalculateAverageScore();
                }

                await sessionsService.SetMovingAverageScoringAsync(Manikin, false);
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
            finally
            {
                IsSessionStarted = false;
                IsFinished = true;
            }
        }

        /// <summary>
        /// Ends the player's race without stopping the device session.
        /// </summary>
        public void StopPlayer()
        {
            IsFinished = true;
        }

        /// <summary>
        /// Example: the last score came at 10.0 s. A call at 11.0 s adds the current Scoring and
        /// sends TotalScore, while a call at 12.5 s is 2500 ms later, so it sends zero and adds
        /// nothing. Repeated calls between scores add the same Scoring again, so the final average
        /// weights each score by how many samples it stayed current.
        /// </summary>
        public void UpdateScore()
        {
            if (!IsRunning)
            {
                return;
            }

            // 2 seconds idle detection; a player without a score yet is idle too
            if (Scoring == null || (DateTime.Now - lastScoreTime).TotalMilliseconds > IdleTime)
            {
                AmbulanceMovement?.Invoke(0);
                return;
            }

            ScoreCollection.Add(Scoring);
            AmbulanceMovement?.Invoke(TotalScore);
        }

        /// <summary>
        /// IsDisappeared is recomputed from the device state, and DeviceDisconnected fires on every
        /// call while the manikin is absent.
        /// </summary>
        public void DeviceStateUpdated()
        {
            RaisePropertyChanged(nameof(IsDisappeared));

            if (IsDisappeared)
            {
                DeviceDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Scores arriving before the start or after the finish are ignored and leave neither
        /// TotalScore nor the idle timestamp changed.
        /// </summary>
        protected override void OnScoringChanged(Scoring scoring)
        {
            if (!IsRunning)
            {
                return;
            }

            base.OnScoringChanged(scoring);
            // Convert.ToInt32 rounds the device total to a whole number before storing it.
            TotalScore = Convert.ToInt32(scoring.TotalScore);
            lastScoreTime = DateTime.Now;

            // The first score triggers UpdateScore immediately, so the ambulance moves without
            // waiting for the next external call.
            if (!isFirstScoreReceived)
            {
                isFirstScoreReceived = true;
                UpdateScore();
            }
        }

        protected override void OnVentilationCompleteEventChanged(VentilationCompleteEvent newValue)
        {
            base.OnVentilationCompleteEventChanged(newValue);
            // The null-conditional calls mean no events are recorded until InitializeSessionAsync
            // has created SessionData.
            Player.SessionData?.VentilationData?.Add(new VentilationEventModel(newValue));
        }

        protected override void OnCompressionCompleteEventChanged(CompressionCompleteEvent newValue)
        {
            base.OnCompressionCompleteEventChanged(newValue);
            Player.SessionData?.CompressionData?.Add(new CompressionEventModel(newValue));
        }

        private Task InitializeProtocolAsync(ResuscitationProtocolType protocolType)
        {
            // The race protocol is mapped to the device enum using the configured chest
            // compression target.
            var cprProtocolType = protocolType.ToBleCprProtocolEnum(settingService.ChestCompressionTarget);
            return SessionHelper.SetProtocolAsync(Manikin, cprProtocolType);
        }

        private async Task InitializeLimits()
        {
            // Limits are kept on the view model and also copied into the session data when it
            // exists.
            Limits = await guidelinesService.GetLimitsAsync(Manikin);

            if (Player.SessionData != null)
            {
                Player.SessionData.Limits = Limits;
            }
        }

        /// <summary>
        /// With no samples, this leaves SessionData.Score and TotalScore as they were. Otherwise
        /// each field is averaged over all samples. Convert.ToByte throws for a value outside
        /// 0–255, and StopSessionAsync catches and logs that.
        /// </summary>
        private void CalculateAverageScore()
        {
            if (!ScoreCollection.Any())
            {
                return;
            }

            // The total is averaged with argument 3, while every other field below uses 0.
            var averageTotalScore = ScoreCollection.Select(x => x.TotalScore).Average(3);
            var score = new Scoring
            {
                CompCyclesScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.CompCyclesScoreReduction).Average(0)),
                CompDeepDepthScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.CompDeepDepthScoreReduction).Average(0)),
                CompDepthScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.CompDepthScoreReduction).Average(0)),
                CompDepthStrokeLengthScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.CompDepthStrokeLengthScoreReduction).Average(0)),
                CompHandPosScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.CompHandPosScoreReduction).Average(0)),
                CompRateHighScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.CompRateHighScoreReduction).Average(0)),
                CompRateLowScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.CompRateLowScoreReduction).Average(0)),
                CompReleaseReductionScore = Convert.ToByte(ScoreCollection.Select(x => x.CompReleaseReductionScore).Average(0)),
                CompressionScore = Convert.ToByte(ScoreCollection.Select(x => x.CompressionScore).Average(0)),
                FlowFractionScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.FlowFractionScoreReduction).Average(0)),
                PreVentsTooFewScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.PreVentsTooFewScoreReduction).Average(0)),
                PreVentsTooManyScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.PreVentsTooManyScoreReduction).Average(0)),
                TotalScore = Convert.ToByte(averageTotalScore),
                VentCyclesScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.VentCyclesScoreReduction).Average(0)),
                VentExcessiveScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.VentExcessiveScoreReduction).Average(0)),
                VentilationScore = Convert.ToByte(ScoreCollection.Select(x => x.VentilationScore).Average(0)),
                VentRateHighScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.VentRateHighScoreReduction).Average(0)),
                VentRateLowScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.VentRateLowScoreReduction).Average(0)),
                VentShallowScoreReduction = Convert.ToByte(ScoreCollection.Select(x => x.VentShallowScoreReduction).Average(0))
            };

            // Assigning TotalScore also writes Player.Score through its setter.
            Player.SessionData.Score = score;
            TotalScore = averageTotalScore;
        }
    }
}
