/*
 * A view model for one manikin in an automatic training session. It starts the session on the
 * device, runs a 250 ms main-thread timer that counts down (timed types) or up (Manual), and moves
 * State from Session or WaitingCompress to Result. A preview session gets its start time when it
 * starts. An auto-started session gets it from the first compression wave, which also starts the
 * timer. When a countdown reaches zero, StopAndCompleteSession stops the device, updates the score
 * and then the statistics, in that order. Every real State change is published through the
 * messenger.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Zalrevel.Events.Models.Enums;

using Zalrevel.Ble.ServiceDefinitions.Ventilation;
using Zalrevel.Ble.ServiceDefinitions.Compression;

using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Navigation;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Presentation.ViewModels.Training.Items
{
    public class AutoTrainingSessionItemViewModel : BaseTrainingSessionItemViewModel
    {
        #region Fields And Properties

        /// <summary>
        /// Period of the Device timer that calls OnUpdatedTick, so the shown time refreshes four
        /// times a second.
        /// </summary>
        private const int IntervalTickByMs = 250;

        private readonly ISessionsService sessionsService;
        private readonly INavigationService navigationService;
        private readonly IMvxMessenger mvxMessenger;

        /// <summary>
        /// Holds the remaining time for timed session types and the elapsed time for Manual.
        /// GetDuration depends on this double meaning.
        /// </summary>
        private TimeSpan tickTime;
        /// <summary>
        /// Set by StartTraining: the start time plus the full session length, or DateTime.MaxValue
        /// for Manual.
        /// </summary>
        private DateTime estimatedFinishTime;

        private AutoTrainingItemState state;
        private SessionTimeType timeType;

        public override CompressionWave CompressionWave => base.CompressionWave;
        public override VentilationWave VentilationWave => base.VentilationWave;
        public override CompressionComplete CompressionComplete => base.CompressionComplete;
        public override VentilationCompleteEvent VentilationCompleteEvent => base.VentilationCompleteEvent;
        public override bool HasDisconnectedPerSession => base.HasDisconnectedPerSession;
        public MvxAsyncCommand NavigateToSessionDetailCommand { get; }

        public SessionTimeType TimeType
        {
            get => timeType;
            set
            {
                if (timeType == value)
                    return;

                // A new type resets TickTime to that type's full length, so the display shows the
                // whole time before training begins.
                SetProperty(ref timeType, value);
                TickTime = timeType.GetTime();
            }
        }

        public TimeSpan TickTime
        {
            get => tickTime;
            set
            {
                if (TimeSpan.Equals(tickTime, value))
                    return;

                SetProperty(ref tickTime, value);
            }
        }

        public AutoTrainingItemState State
        {
            get => state;
            set
            {
                if (state == value)
                    return;

                // The message and the IsTickAvailable refresh happen only when SetProperty reports
                // a change, so listeners see each state transition once.
                if (SetProperty(ref state, value))
                {
                    mvxMessenger?.Publish(new ChangedAutoSessionStateMessage(this, this.state));
                    RaisePropertyChanged(nameof(IsTickAvailable));
                }
            }
        }

        /// <summary>
        /// Falls back to 0 when there is no session data yet.
        /// </summary>
        public float Score => (SessionData?.CurrentScore ?? 0f);

        /// <summary>
        /// On phones the small result layout is used only when more than two items are connected.
        /// On other idioms it is used only in grid view.
        /// </summary>
        public bool IsSmallResultAvailable =>
            DeviceInfo.Idiom == DeviceIdiom.Phone
                ? (CountConnectedItems > 2)
                : (RuntimeValues.TrainingView == TrainingView.Grid);

        public bool IsTickAvailable => State == AutoTrainingItemState.Session;

        /// <summary>
        /// The first tip, or null when there is no data or there are no tips.
        /// </summary>
        public ImprovementTip ImprovementTip => SessionData?.Tips?.FirstOrDefault();

        #endregion

        public AutoTrainingSessionItemViewModel(ManikinDevice manikin, ISettingService settingService,
            IManikinsService manikinsService, ICrashAnalyticsService analyticsService,
            IGuidelinesService guidelinesService, IDialogService dialogService, IDatabaseService databaseService,
            ISessionsService sessionsService, INavigationService navigationService, IMvxMessenger mvxMessenger,
            CancellationToken cancellationToken, IRuntimeValuesService runtimeValuesService, ResuscitationProtocolType protocolType)
            : base(manikin, settingService, runtimeValuesService, manikinsService, analyticsService, guidelinesService, dialogService, databaseService, sessionsService, cancellationToken, protocolType)
        {
            // The messenger is assigned before State is set, so the initial state change can be
            // published.
            this.sessionsService = sessionsService;
            this.mvxMessenger = mvxMessenger;
            this.navigationService = navigationService;

            State = AutoTrainingItemState.Session;

            NavigateToSessionDetailCommand = new MvxAsyncCommand(OnNavigateToSessionDetailAsync);
            // Through the setter, this also fills TickTime from GetTime for TwoMinutes.
            TimeType = SessionTimeType.TwoMinutes;
        }

        #region Methods

        public override async Task StartSessionAsync(ResuscitationProtocolType? fakeProtocolType = null)
        {
            try
            {
                IsBusy = true;

                UpdateConnectionState(!IsManikinConnected);

                await base.StartSessionAsync(fakeProtocolType);

                // A preview starts on the device at once and records its start time now. Otherwise
                // the start time stays default, so the first compression wave calls StartTraining.
                // The auto-start call is told whether the protocol is compressions only.
                if (IsPrewSession)
                {
                    await SessionHelper.StartSessionAsync(Manikin, false, false);

                    SessionStartTime = DateTime.UtcNow.ConvertToGregorianCalendar();
                }
                else
                {
                    SessionStartTime = default(DateTime);

                    await SessionHelper.AutoStartSessionAsync(Manikin, false, (Protocol == ResuscitationProtocolType.Compressions));
                }

                // A preview waits for compressions, while an auto-started session is already in
                // the Session state that score and statistics updates require.
                State = IsPrewSession ? AutoTrainingItemState.WaitingCompress : AutoTrainingItemState.Session;
            }
            finally
            {
                IsBusy = false;
                // The display is reset to the full length even if starting throws.
                TickTime = TimeType.GetTime();
            }
        }

        public override async Task StopSessionAsync(bool addDelay)
        {
            // Does nothing unless a session was started, which also makes StopAndCompleteSession
            // return early.
            if (!IsSessionStarted)
                return;

            try
            {
                IsBusy = true;

                await base.StopSessionAsync(addDelay);

                // The base stop always runs, but the device is told to stop only while it is still
                // connected.
                if (IsManikinConnected)
                    await sessionsService.StopSessionAsync(Manikin, addDelay);
            }
            catch (Exception ex)
            {
                // Errors are shown in a dialog only in debug builds, then tracked and swallowed,
                // so callers such as StopAndCompleteSession go on to the next step.
                if (IsDebug)
                    await DialogService.ShowComfirmAsync(ex.Message, ex.StackTrace, SkillReporter.Core.Presentation.Localization.Resources.Okay, null);

                AnalyticsService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override async Task UpdateSessionScoreAsync()
        {
            try
            {
                // Skipped once State is Result. Because of that, score updates stop after
                // statistics have been produced.
                if (IsManikinConnected && State == AutoTrainingItemState.Session)
                {
                    await sessionsService.UpdateSessionScoreAsync(SessionData, GetDuration(), SessionStartTime);

                    await RaisePropertyChanged(nameof(Score));
                }
            }
            catch (Exception ex)
            {
                // A failure while the manikin is disconnected is recorded on the session data
                // instead of being rethrown.
                if (!IsManikinConnected && SessionData != null)
                    SessionData.HasDisconnectedPerSession = true;

                AnalyticsService.TrackError(ex);
            }
        }


        public override async Task UpdateSessionStatisticsAsync()
        {
            try
            {
                IsBusy = true;

                // Statistics are computed only for a connected manikin in the Session state whose
                // data has results. Otherwise State stays unchanged.
                if (IsManikinConnected && State == AutoTrainingItemState.Session &&
                    SessionData.HasResults())
                {
                    await sessionsService.UpdateSessionStatisticAsync(SessionData, GetDuration(), SessionStartTime);

                    // The database save and the tracking calls are started without being awaited,
                    // so their failures do not reach this catch block.
                    if (!SettingsService.IsLearnerUser)
                        DatabaseService.SaveAsync(SessionData).Forget();

                    sessionsService.TrackSessionStatisticAsync(new[] { SessionData }).Forget();
                    await TrackManikinLifeTimeInfo();

                    // Moving to Result publishes the state message and turns IsTickAvailable off.
                    State = AutoTrainingItemState.Result;
                }
            }
            catch (Exception ex)
            {
                if (IsDebug)
                    await DialogService.ShowComfirmAsync(ex.Message, ex.StackTrace, SkillReporter.Core.Presentation.Localization.Resources.Okay, null);

                if (!IsManikinConnected && SessionData != null)
                    SessionData.HasDisconnectedPerSession = true;

                AnalyticsService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The order matters. The device is stopped with a delay first, then the score is updated
        /// while State is still Session, and only the statistics step moves State to Result.
        /// </summary>
        public async Task StopAndCompleteSession()
        {
            if (!IsSessionStarted)
                return;

            try
            {
                IsBusy = true;

                await StopSessionAsync(true);
                await UpdateSessionScoreAsync();
                await UpdateSessionStatisticsAsync();

            }
            catch (Exception ex)
            {
                if (IsDebug)
                    await DialogService.ShowComfirmAsync(ex.Message, ex.StackTrace, SkillReporter.Core.Presentation.Localization.Resources.Okay, null);

                AnalyticsService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override async Task StopPreviewSessionAsync()
        {
            await base.StopPreviewSessionAsync();

            // Clearing the start time means a later auto-start again waits for the first
            // compression.
            SessionStartTime = default(DateTime);

            await sessionsService.StopSessionAsync(Manikin, false);
        }

        public async Task RestartSession()
        {
            // Clearing IsSessionStarted also makes a running timer stop on its next tick, because
            // OnUpdatedTick returns false.
            IsSessionStarted = false;
            IsPrewSession = false;
            TickTime = TimeType.GetTime();
            SetDefaultData();
            SessionStartTime = default(DateTime);

            // Local state is reset before the session is aborted on the device.
            await sessionsService.AbortSessionAsync(Manikin, false);
        }

        public async Task RefreshUI()
        {
            await RaisePropertyChanged(nameof(IsSmallResultAvailable));
        }

        #endregion

        #region Helpers

        protected override void OnCompressionWaveChanged(CompressionWave newValue)
        {
            // An auto-started session begins with its first compression.
            if (IsSessionStarted && !IsPrewSession && SessionStartTime == default(DateTime))
                StartTraining();

            base.OnCompressionWaveChanged(newValue);
        }

        private void StartTraining()
        {
            // Keeps a start time that is already set and records the current time otherwise.
            if (SessionStartTime == default(DateTime))
                SessionStartTime = DateTime.UtcNow.ConvertToGregorianCalendar();

            // For example, with start S and a TickTime of 2 minutes, the finish is S + 2 minutes.
            // Manual sessions never reach their finish.
            estimatedFinishTime = (TimeType == SessionTimeType.Manual)
                ? DateTime.MaxValue
                : SessionStartTime + TickTime;

            Device.InvokeOnMainThreadAsync(() =>
            {
                // Device.StartTimer keeps calling OnUpdatedTick while it returns true and stops it
                // when it returns false.
                Device.StartTimer(TimeSpan.FromMilliseconds(IntervalTickByMs), OnUpdatedTick);
            });
        }

        private bool OnUpdatedTick()
        {
            // The timer ends once the session is no longer started, for example after a stop or a
            // restart.
            if (!IsSessionStarted)
                return false;

            if (TimeType != SessionTimeType.Manual)
            {
                // For example, with the finish at S + 120 s and the current time at S + 119.8 s,
                // TickTime is 0.2 s. On the next tick it is at or below zero and the session
                // completes.
                TickTime = estimatedFinishTime - DateTime.UtcNow.ConvertToGregorianCalendar();
                if (TickTime <= TimeSpan.Zero)
                {
                    // The timer callback is synchronous, so completion is started without being
                    // awaited. Returning false stops further ticks and avoids a second completion.
                    StopAndCompleteSession().Forget();

                    return false;
                }

                return true;
            }
            else
            {
                // Manual sessions count up from the start time and never finish on their own.
                TickTime = DateTime.UtcNow.ConvertToGregorianCalendar() - SessionStartTime;
                return true;
            }
        }

        private Task OnNavigateToSessionDetailAsync()
        {
            // The selection is tracked for analytics before navigating to the session details.
            AnalyticProvider.TrackEvent("Auto training session item", InteractionType.Selection, "Open Session Details");

            return navigationService.NavigateSessionDetailsAsync(
                SessionData,
                SkillReporter.Core.Presentation.Localization.Resources.TrainingView_Title,
                isBackToRootFuncAvailable: true);
        }

        private TimeSpan GetDuration()
        {
            // For Manual, TickTime is already the elapsed time. For timed types it is the full
            // length minus the remaining time: if GetTime gives 120 s and 30 s remain, the
            // duration is 90 s.
            if (TimeType == SessionTimeType.Manual)
                return TickTime;
            else
                return TimeType.GetTime() - TickTime;
        }

        #endregion
    }
}
