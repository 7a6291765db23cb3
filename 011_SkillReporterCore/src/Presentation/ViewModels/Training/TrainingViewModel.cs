/*
 * Runs a timed training session across the connected manikins, with one item view model per
 * manikin. It moves the session through the preview, starting, started and stopping states. Once
 * the state becomes Started, a one-second timer updates TickTime. TickTime counts down to a finish
 * time, or counts up in manual mode, and each change recomputes SessionProgress. When the
 * countdown reaches zero, or the user stops, each manikin is stopped, the qualifying session data
 * is scored and saved, and the results view is opened. _startedSessionTime and
 * _estimatedFinishTime are set by StartTick and shared by the tick, the duration and the save
 * steps.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalrevel.Helpers;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MvvmCross.Base;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Presentation.ViewModels.Training.Items;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Presentation.ViewModels.Training
{
    public class TrainingViewModel : BaseTrainingViewModel
    {
        /// <summary>
        /// Period of the Device.StartTimer callback in seconds, so TickTime changes about once per
        /// second.
        /// </summary>
        private const int IntervalTickBySec = 1;

        private string _title = Resources.TrainingView_Title;

        /// <summary>
        /// Set in StartTick; it is the base for elapsed time in manual mode and is passed to the
        /// score statistics when saving.
        /// </summary>
        private DateTime _startedSessionTime;
        /// <summary>
        /// DateTime.MaxValue in manual mode, so the countdown branch never finishes the session
        /// there.
        /// </summary>
        private DateTime _estimatedFinishTime;

        private double _sessionProgress;
        /// <summary>
        /// Replaced with a new source on every progress update and disposed by
        /// CancelProgressTokenSource, which SetDefaultData also calls.
        /// </summary>
        private CancellationTokenSource _progressTokenSource;

        public override string Title
        {
            set
            {
                // The ordinal comparison skips PropertyChanged when the text is unchanged.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
            get => _title;
        }

        public override SessionState SessionState
        {
            get => base.SessionState;
            set
            {
                // The countdown starts whenever the session becomes Started.
                var isStarting = value == SessionState.Started && base.SessionState != value;
                // isStarting is read before this assignment because afterwards base.SessionState
                // already equals value. Setting Started again while already Started therefore does
                // not start a second timer.
                base.SessionState = value;
                if (isStarting)
                    StartTick();
            }
        }

        public override TimeSpan TickTime
        {
            get => base.TickTime;
            set
            {
                // Every tick goes through this setter, so SessionProgress is recomputed once per
                // second while counting down.
                base.TickTime = value;
                UpdateProgress();
            }
        }

        public double SessionProgress
        {
            set
            {
                if (_sessionProgress == value)
                    return;

                SetProperty(ref _sessionProgress, value);
            }
            get => _sessionProgress;
        }

        public TrainingViewModel(
            IManikinsService manikinsService,
            ISessionsService sessionsService,
            IMvxMessenger mvxMessenger,
            IDatabaseService databaseService,
            ICrashAnalyticsService analyticsService,
            IDialogService dialogService,
            IGuidelinesService guidelinesService,
            IEnvironmentConfigurationService configurationService,
            IRuntimeValuesService runtimeValuesService)
            : base(manikinsService, sessionsService, mvxMessenger, databaseService,
                analyticsService, dialogService, guidelinesService, configurationService, runtimeValuesService)
        {
        }

        /// <summary>
        /// Builds the item list from connected manikins; with no connected device it leaves
        /// ItemSource untouched.
        /// </summary>
        protected override void InitializeManikins()
        {
            if (!IsAnyDevicesConnected)
                return;

            var source = ManikinsService.GetConnectedManikins(RuntimeValues.ConnectioneType);

            // Little-firmware manikins are excluded only for HPCPR; with any other protocol
            // every manikin stays in the list.
            ExcludedManikinDevices = SelectedProtocolType != ResuscitationProtocolType.HPCPR ?
                Enumerable.Empty<ManikinDevice>() :
                source.Where(d => d.DeviceFirmwareType == DeviceFirmwareType.Little);

            // Manikins in DFU mode and the excluded Little-firmware devices are dropped. The rest
            // are ordered by their position in ArrangedManikinId. When that list is null, every
            // key is null and the stable OrderBy keeps the service's order.
            var collection = source.Where(d => !d.IsInDFUMode).Except(ExcludedManikinDevices)
                .OrderBy(d => RuntimeValues.ArrangedManikinId?.IndexOf(d.Id))
                .Select(manikin =>
                new TrainingSessionItemViewModel(
                    manikin,
                    SettingService,
                    RuntimeValues,
                    ManikinsService,
                    AnalyticsService,
                    GuidelinesService,
                    DialogService,
                    DatabaseService,
                    SessionsService,
                    CompletingSessionTokenSource.Token,
                    SelectedProtocolType))
                    .Cast<BaseTrainingSessionItemViewModel>();

            // SwitchTo replaces the list contents. The first and last items are then flagged, so a
            // single manikin gets both IsFirst and IsLast.
            ItemSource.SwitchTo(collection);
            RaisePropertyChanged(() => IsManikinSingle);

            var firstItem = ItemSource?.FirstOrDefault();
            if (firstItem != null)
                firstItem.IsFirst = true;

            var lastItem = ItemSource?.LastOrDefault();
            if (lastItem != null)
                lastItem.IsLast = true;
        }

        public override void ViewAppearing()
        {
            // CanStartSession is re-raised before the base handling so the start button reflects
            // the current devices when the view returns.
            RaisePropertyChanged(() => CanStartSession);

            base.ViewAppearing();
        }

        /// <summary>
        /// Stops the preview first, then starts each connected manikin one after another, then
        /// starts the service session for them.
        /// </summary>
        protected override async Task OnStartSessionAsync()
        {
            try
            {
                SessionState = SessionState.Starting;
                LoadingText = Resources.LoadingSessionView_Loading;
                IsBusy = true;

                await StopPreviewSessionCommand.ExecuteAsync();

                ItemSource.ForEach(item => item.UpdateConnectionState(!item.IsManikinConnected));
                // This query is lazy. The Select at the StartSessionAsync call below re-evaluates
                // it, so the service gets the manikins still connected at that moment.
                var connectedManikins = ItemSource.Where(manikin => manikin.IsManikinConnected).Distinct();

                foreach (var manikin in connectedManikins)
                {
                    manikin.IsMainSessionStarted = true;
                    await manikin.StartSessionAsync();
                }

                LoadingText = Resources.LoadingSessionView_Starting_Sessions;

                await SessionsService.StartSessionAsync(connectedManikins.Select(d => d.Manikin));
                await base.OnStartSessionAsync();
            }
            catch (Exception e)
            {
                // The exception is only shown in a dialog in debug builds; it is always reported
                // to analytics.
                if (IsDebug)
                {
                    IsBusy = false;
                    await DialogService.ShowComfirmAsync(e.Message, e.StackTrace, "Ok", AlertObjectViewType.Warning);
                }
                AnalyticsService.TrackError(e);
            }
            finally
            {
                // Even after a failure the state ends as Started, which goes through the setter
                // and starts the timer.
                SessionState = SessionState.Started;
                IsBusy = false;
            }
        }

        /// <summary>
        /// If no connected item recorded activity, the empty-session path runs instead; it stops
        /// the session and returns to preview without saving or navigating.
        /// </summary>
        protected override async Task OnStopSessionAsync()
        {
            LoadingText = Resources.LoadingSessionView_Loading_Results;
            IsBusy = true;

            await base.OnStopSessionAsync();

            if (!ItemSource.Cast<TrainingSessionItemViewModel>().Any(item => item.IsManikinConnected && item.HaveActivity))
            {
                await StopEmptySessionAsync().ConfigureAwait(true);
                return;
            }

            SessionState = SessionState.Stopping;

            try
            {
                // Read before the manikins are stopped and SetDefaultData resets the values. With
                // a 120 s session and 30 s left, the duration is 90 s.
                var duration = GetDuration();
                foreach (var manikin in ItemSource)
                {
                    manikin.IsMainSessionStarted = false;
                    await manikin.StopSessionAsync(false);
                }

                await SessionsService.StopSessionAsync(TrainingDevices, true).ConfigureAwait(true);

                await SaveSessionData(duration);

                SetDefaultData();

                // Navigation happens only when at least one item is still connected; otherwise the
                // view stays put after the reset.
                if (!ItemSource.All(manikin => !manikin.IsManikinConnected))
                    await NavigateToResult().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // On failure the data is still reset so the view returns to its default state, and
                // no results view is opened.
                SetDefaultData();

                AnalyticsService.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override async Task OnStartPreviewSessionAsync()
        {
            try
            {
                SessionState = SessionState.PreviewInitializing;
                LoadingText = Resources.LoadingSessionView_Loading;
                IsBusy = true;

                ItemSource.Distinct().ForEach(item => item.UpdateConnectionState(!item.IsManikinConnected));

                // Select is lazy, so each StartPrewSessionAsync begins only when the loop reaches
                // it; the previews start one at a time.
                var startManikinTasks = ItemSource.Where(manikin => manikin.IsManikinConnected)
                    .Distinct()
                    .Select(item => item.StartPrewSessionAsync());

                foreach(var task in startManikinTasks)
                    await task;

                // A fixed half-second pause separates the manikin previews from starting the
                // service session.
                await Task.Delay(500);

                await SessionsService.StartSessionAsync(TrainingDevices).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // The catch sets None, but the finally block always leaves the state at Preview.
                IsPreviewSessionCrashed = true;
                SessionState = SessionState.None;
                AnalyticsService.TrackError(e);
            }
            finally
            {
                IsBusy = false;
                SessionState = SessionState.Preview;
            }
        }

        /// <summary>
        /// Asks for confirmation after the base handling; any answer other than Positive leaves the
        /// session running.
        /// </summary>
        protected override async Task OnRestartSessionAsync()
        {
            await base.OnRestartSessionAsync();

            var result = await DialogService.ShowPromptAsync(
                Resources.DialogView_Restart_Title,
                Resources.DialogView_Restart_Message,
                Resources.Restart,
                Resources.Cancel,
                AlertObjectViewType.Restart);

            if (result != ResultAlertType.Positive)
                return;

            try
            {
                LoadingText = Resources.LoadingSessionView_Loading;
                IsBusy = true;

                // As with the preview, the lazy Select makes each item stop in turn; all items are
                // stopped, connected or not.
                var stopSessionManikinTasks = ItemSource.Select(item => item.StopSessionAsync(true));

                foreach (var task in stopSessionManikinTasks)
                    await task;

                await SessionsService.StopSessionAsync(TrainingDevices, true).ConfigureAwait(true);

                var startSessionManikinTasks = ItemSource.Where(manikin => manikin.IsManikinConnected)
                    .Distinct()
                    .Select(item => item.StartSessionAsync());

                foreach (var task in startSessionManikinTasks)
                    await task.ConfigureAwait(true);

                LoadingText = Resources.LoadingSessionView_Starting_Sessions;
                await SessionsService.StartSessionAsync(TrainingDevices).ConfigureAwait(true);

                // Tracking is fire-and-forget, so a slow or failing tracking call does not hold up
                // the restart.
                TrainingDevices.ForEach(d => TrackStart(d).Forget());

                // The progress is reset and its token source cancelled. There is no catch here, so
                // exceptions propagate after the finally block restores Started and clears IsBusy.
                SetDefaultData(isSessionStopped: false);
            }
            finally
            {
                SessionState = SessionState.Started;
                IsBusy = false;
            }
        }

        /// <summary>
        /// isSessionStopped is ignored; the base always receives true.
        /// </summary>
        protected override void SetDefaultData(bool wipeall = true, bool isSessionStopped = true)
        {
            base.SetDefaultData(wipeall, true);

            SessionProgress = 0;
            CancelProgressTokenSource();
        }

        protected override void HandleDeviceDisappearing(BaseTrainingSessionItemViewModel itemViewModel)
        {
            base.HandleDeviceDisappearing(itemViewModel);
        }

        /// <summary>
        /// Marks the session as Stopping and stops the service session. It then runs the preview
        /// command so the manikins go back to preview.
        /// </summary>
        protected override async Task StopEmptySessionAsync()
        {
            try
            {
                IsBusy = true;

                SessionState = SessionState.Stopping;

                await base.StopEmptySessionAsync();

                await SessionsService.StopSessionAsync(TrainingDevices, true).ConfigureAwait(true);

                await StartPreviewSessionCommand.ExecuteAsync();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void StartTick()
        {
            // The same calendar conversion is applied here and in each tick, so the differences
            // compare like with like.
            _startedSessionTime = DateTime.UtcNow.ConvertToGregorianCalendar();
            // The finish time is the start plus the current TickTime; for example, a 2-minute
            // TickTime at 10:00:00 gives 10:02:00.
            _estimatedFinishTime = SelectedTimeType == SessionTimeType.Manual ? DateTime.MaxValue : _startedSessionTime + TickTime;

            Device.StartTimer(TimeSpan.FromSeconds(IntervalTickBySec), OnUpdatedTick);
        }

        /// <summary>
        /// Returning false ends the Device.StartTimer loop; this happens once the state leaves
        /// Started or the countdown runs out.
        /// </summary>
        private bool OnUpdatedTick()
        {
            if (SessionState != SessionState.Started)
                return false;

            if (SelectedTimeType != SessionTimeType.Manual && SessionState != SessionState.Preview)
            {
                // The remaining time is recomputed from the clock rather than decremented, so late
                // ticks do not accumulate drift.
                TickTime = _estimatedFinishTime - DateTime.UtcNow.ConvertToGregorianCalendar();

                if(TickTime <= TimeSpan.Zero)
                {
                    // At zero or below, the stop command runs once and the timer is ended.
                    StopSessionCommand.Execute();

                    return false;
                }
            }
            else
            {
                // In manual mode TickTime holds the elapsed time, which GetDuration returns
                // directly.
                TickTime = DateTime.UtcNow.ConvertToGregorianCalendar() - _startedSessionTime;
            }

            return true;
        }

        private void CancelProgressTokenSource()
        {
            _progressTokenSource?.Cancel();
            _progressTokenSource?.Dispose();
            _progressTokenSource = null;
        }

        /// <summary>
        /// Manual mode has no total, so the progress is left as is.
        /// </summary>
        private void UpdateProgress()
        {
            if (SelectedTimeType == SessionTimeType.Manual)
                return;

            CancelProgressTokenSource();
            _progressTokenSource = new CancellationTokenSource();

            try
            {
                var timeValue = SelectedTimeType.GetTime().TotalSeconds;
                // Fraction of the selected time already used: with 120 s total and 30 s left,
                // progress is 1 − 30/120 = 0.75.
                SessionProgress = 1 - TickTime.TotalSeconds / timeValue;
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException is swallowed only when more than one item is listed;
                // with one or none it is rethrown.
                if (ItemSource.Count <= 1)
                    throw;
            }
        }

        private TimeSpan GetDuration()
        {
            if (SelectedTimeType == SessionTimeType.Manual)
                return TickTime;

            // The countdown holds the remaining time, so the duration is the total minus the
            // remaining time.
            return SelectedTimeType.GetTime() - TickTime;
        }

        private async Task SaveSessionData(TimeSpan duration)
        {
            // Keeps only the data of items that never disconnected during the session, have
            // results and are still connected.
            var sessionDatas = ItemSource.Where(i => i.HasDisconnectedPerSession == false && (i.SessionData?.HasResults() ?? false) && i.Manikin.State == DeviceState.Connected)
                .Select(item => item.SessionData).ToList();

            await SessionsService.UpdateSessionScoreStatisticAsync(sessionDatas, duration, _startedSessionTime);

            // Scores and tracking run for every user, but learner users' data is not written to
            // the database.
            if (!SettingService.IsLearnerUser)
                await DatabaseService.SaveAsync(sessionDatas).ConfigureAwait(true);

            await SessionsService.TrackSessionStatisticAsync(sessionDatas);
        }
    }
}
