/*
 * Runs a timed race in which several manikin players train at once and are ranked when it ends.
 * Prepare builds one item per player from the navigation parameter, and Initialize resets the
 * timer and then sets up every player's session behind a loading dialog. The start command plays a
 * 3-2-1 countdown, starts every player's session together and launches a one-second timer that
 * counts the remaining time down from the clock and refreshes scores. The race stops when the
 * timer runs out, when the last player finishes, or when the user stops it. Stopping ranks the
 * players, reports statistics and opens the results view, while device status messages can instead
 * send the user back to device selection once every player has disappeared.
 */
using SkillReporter.Core.Infrastructure.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Forms.Internals;
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Audio;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Core.Presentation.ViewModels.Race.Items;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using Xamarin.Forms;

namespace SkillReporter.Core.Presentation.ViewModels.Race
{
    public class RaceTrainingViewModel : BaseViewModel<RaceTrainingParameter>
    {
        #region Constants

        /// <summary>
        /// Seconds between countdown steps and between timer ticks; Task.Delay takes milliseconds,
        /// so 1 becomes 1000 ms.
        /// </summary>
        private const int IntervalTickBySec = 1;

        #endregion

        #region Fields

        private readonly ISettingService settingService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly ISessionsService sessionsService;
        private readonly IGuidelinesService guidelinesService;
        private readonly IDialogService dialogService;
        private readonly IAudioPlayerService audioPlayerService;
        private readonly IManikinsService manikinsService;
        private readonly IMvxMessenger mvxMessenger;
        private readonly IPhoneActionService phoneActionService;
        /// <summary>
        /// Copied from the parameter in Prepare and used for each player's session setup and for
        /// start analytics.
        /// </summary>
        private ResuscitationProtocolType resuscitationProtocolType;
        private bool canStartSession;
        /// <summary>
        /// True only while Countdown runs, so OnStartGameAsync can ignore a start request made
        /// during the countdown.
        /// </summary>
        private bool isTickAvailable;
        private int countdownTick;

        /// <summary>
        /// Set in StartTick; each tick works out the remaining time against estimatedFinishTime
        /// instead of subtracting a second, so late timer ticks do not build up drift.
        /// </summary>
        private DateTime startedSessionTime;
        private DateTime estimatedFinishTime;

        /// <summary>
        /// Remaining race time; SetDefaultData resets it to the full session length, and it still
        /// holds that length when StartTick adds it to the start time.
        /// </summary>
        private TimeSpan tickTime;

        private bool isSessionStarted;
        private bool isSessionStarting;
        #endregion

        #region MessageTokens

        /// <summary>
        /// Kept so Unsubscribe can release the subscription; it is set to null afterwards, so a
        /// second Unsubscribe does nothing.
        /// </summary>
        private MvxSubscriptionToken updateDeviceStatusToken;

        #endregion

        #region Analytics

        public override string AnalyticsTitle => "Race Training";

        #endregion

        #region Bindable Properties

        /// <summary>
        /// This setter and the other bindable setters return early on an unchanged value, so
        /// SetProperty and its change notification are skipped.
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
                SetProperty(ref isSessionStarted, value);
            }
        }

        public bool CanStartSession
        {
            get => canStartSession;
            set
            {
                if (canStartSession == value)
                {
                    return;
                }
                SetProperty(ref canStartSession, value);
            }
        }

        public bool IsTickAvailable
        {
            get => isTickAvailable;
            set
            {
                if (isTickAvailable == value)
                {
                    return;
                }

                SetProperty(ref isTickAvailable, value);
            }
        }

        public int CountdownTick
        {
            get => countdownTick;
            set
            {
                if (countdownTick == value)
                {
                    return;
                }

                SetProperty(ref countdownTick, value);
            }
        }

        public TimeSpan TickTime
        {
            get => tickTime;
            set
            {
                if (tickTime.Equals(value))
                {
                    return;
                }

                SetProperty(ref tickTime, value);
            }
        }

        public bool IsSessionStarting
        {
            get => isSessionStarting;
            set
            {
                if (isSessionStarting == value)
                {
                    return;
                }
                SetProperty(ref isSessionStarting, value);
            }
        }

        /// <summary>
        /// Computed on each read, so OnUpdateDeviceStatusMessage raises its change by hand; All
        /// also returns true when ItemSource is empty.
        /// </summary>
        public bool IsAllDevicesDisconnected => ItemSource.All(i => i.IsDisappeared);

        /// <summary>
        /// True from five players upward.
        /// </summary>
        public bool IsItemCountHasMaxCount => ItemSource.Count > 4;

        #endregion

        #region Commands

        public MvxCommand StartGameCommand { get; }
        public MvxCommand StopGameCommand { get; }

        #endregion

        public MvxObservableCollection<RacePlayerItemViewModel> ItemSource { get; } = new MvxObservableCollection<RacePlayerItemViewModel>();

        public RaceTrainingViewModel(
            ISettingService settingService,
            IRuntimeValuesService runtimeValuesService,
            ISessionsService sessionsService,
            IGuidelinesService guidelinesService,
            IDialogService dialogService,
            IAudioPlayerService audioPlayerService,
            IManikinsService manikinsService,
            IMvxMessenger mvxMessenger,
            IPhoneActionService phoneActionService
        )
        {
            this.settingService = settingService;
            this.runtimeValuesService = runtimeValuesService;
            this.sessionsService = sessionsService;
            this.guidelinesService = guidelinesService;
            this.dialogService = dialogService;
            this.audioPlayerService = audioPlayerService;
            this.manikinsService = manikinsService;
            this.mvxMessenger = mvxMessenger;
            this.phoneActionService = phoneActionService;

            StartGameCommand = new MvxCommand(() => OnStartGameAsync().Forget());

            // The stop command can only execute while IsSessionStarted is true, and
            // OnStopGameAsync checks that flag again itself.
            StopGameCommand = new MvxCommand(() => OnStopGameAsync().Forget(), () => IsSessionStarted);
        }

        public override void Prepare(RaceTrainingParameter parameter)
        {
            // Players whose manikin is in DFU mode are left out; every other player is wrapped in
            // an item that shares this view model's services.
            ItemSource.AddRange(
                parameter.Players.Where(d=>!d.Manikin.IsInDFUMode)
                    .Select(i => new RacePlayerItemViewModel(i, sessionsService, settingService, guidelinesService, runtimeValuesService, manikinsService)));

            resuscitationProtocolType = parameter.ResuscitationProtocolType;
        }

        public override Task Initialize()
        {
            SetDefaultData();

            // Not awaited, so Initialize returns while the setup dialog and session setup are
            // still running.
            PreparePlayerToStartSession()
                .Forget();

            return base.Initialize();
        }
        public override void ViewDestroy(bool viewFinishing = true)
        {
            ItemSource.ForEach(item => item.UnsubscribeToCharacteristics());
            base.ViewDestroy(viewFinishing);
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            updateDeviceStatusToken = mvxMessenger.Subscribe<UpdateDeviceStatusMessage>(OnUpdateDeviceStatusMessage);
        }


        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            if (updateDeviceStatusToken != null)
            {
                mvxMessenger.Unsubscribe<UpdateDeviceStatusMessage>(updateDeviceStatusToken);
                updateDeviceStatusToken.Dispose();
                updateDeviceStatusToken = null;
            }
        }        
        #region Logic        

        private async Task OnStartGameAsync()
        {
            // A start request made during the countdown returns here, so the countdown is not run
            // twice at once.
            if (IsTickAvailable)
            {
                return;
            }

            try
            {
                IsSessionStarting = true;
                // SetDefaultData refills TickTime with the full length but also sets
                // CanStartSession to true, so the next line turns it off again.
                SetDefaultData();
                CanStartSession = false;

                ItemSource.ForEach(player => player.IsSessionStarted = false);

                await Countdown();

                // Every session starts concurrently, and the timer starts only after all have
                // started, so each player gets the full time.
                await Task.WhenAll(ItemSource.Select(item => item.StartSessionAsync()));

                StartTick();
                IsSessionStarted = true;

                // TrackStart reads TickTime before the first tick has fired, so it reports the
                // full length, e.g. 120 for a two-minute session.
                ItemSource.ForEach(player => TrackStart(player.Manikin));

                AnalyticProvider.TrackEvent(AnalyticsTitle, logic: "Start Button");
            }
            finally
            {
                // Runs even when the countdown or a session start throws, so the starting state is
                // never left set.
                IsSessionStarting = false;
            }
        }

        private async Task OnStopGameAsync()
        {
            // Asks for confirmation only when time remains and some player is unfinished. Stops
            // raised by timer expiry or by the last player finishing skip the prompt, and so does
            // a stop before any start, because the finish time still holds its default value.
            if (estimatedFinishTime - DateTimeExtensions.ConvertToGregorianCalendar(DateTime.UtcNow) > TimeSpan.Zero && !ItemSource.All(i => i.IsFinished))
            {
                var alertResult = await dialogService.ShowPromptAsync(Resources.Race, Resources.ConfirmStop, Resources.Yes, Resources.No, AlertObjectViewType.Restart);
                if (alertResult != ResultAlertType.Positive)
                {
                    return;
                }
            }

            // A stop that comes in after another stop has already cleared the flag returns here.
            if (!IsSessionStarted)
            {
                return;
            }

            // Cleared before the first await, so the next timer tick returns false and stops the
            // timer, and stops raised meanwhile exit early.
            IsSessionStarted = false;
            LoadingSessionViewModel loadViewModel = null;
            using (var dialog = await dialogService.ShowLoadingSessionAsync(LoadingSessionType.LoadingResults))
            {
                loadViewModel = dialog;
                try
                {
                    // Elapsed time is the full length minus what was left: 120 s with 30 s left
                    // gives 90 s. On expiry TickTime is at or below zero, e.g. -0.2 s, which gives
                    // 120.2 s.
                    var duration = runtimeValuesService.SessionTimeType.GetTime() - TickTime;

                    ItemSource.ForEach(item => item.StopPlayer());
                    await Task.WhenAll(ItemSource.Select(async item =>
                    {
                        await item.StopSessionAsync(duration);
                        // Unhooked so that a finishing event arriving after the race cannot
                        // trigger another stop.
                        item.PlayerFinished -= OnPlayerFinished;
                    }));
                    // Places are worked out only after every session has stopped, so IsFinished
                    // and TotalScore no longer change.
                    CalculateWinningPlaces();

                    // Only players with results whose manikin is still connected are reported;
                    // this LINQ query runs only when the sessions service enumerates it.
                    var allPlayers = ItemSource.Where(i =>
                                                        i.Player.SessionData.HasResults() &&
                                                        i.Player.Manikin.State == DeviceState.Connected)
                                               .Select(i => i.Player.SessionData);

                    sessionsService.TrackSessionStatisticAsync(allPlayers).Forget();
                }
                finally
                {
                    // Closes the loading dialog whether or not stopping the sessions threw; the
                    // using block disposes it afterwards.
                    loadViewModel?.GoBack.Execute();
                }
            }

            // The results view gets every player, including disappeared ones, which
            // CalculateWinningPlaces gave place 0.
            await NavigationService.NavigateRaceResultAsync(ItemSource.Select(i => i.Player));

            // Restores the full time and the start state once the navigation call has returned.
            SetDefaultData();
            AnalyticProvider.TrackEvent(AnalyticsTitle, logic: "Stop Button");
        }

        private void TrackStart(ManikinDevice manikinDevice)
        {
            // Any exception from generating the session id or from the analytics call is
            // swallowed, so one player's failure does not stop the ForEach that tracks the others.
            try
            {
                var timeLength = TickTime.TotalSeconds;

                manikinsService.GenerateNewSessionId(manikinDevice);

                // The device's extra data is matched by id; if none matches, FirstOrDefault passes
                // null.
                AnalyticProvider.TrackStartSession(
                        manikinsService.DevicesExtraData.FirstOrDefault(d => d.Device.Id == manikinDevice.Id),
                        timeLength,
                        resuscitationProtocolType,
                        SettingService.ChestCompressionTarget)
                    .Forget();
            }
            catch
            {
            }
        }

        #endregion

        #region Private Methods

        private async Task Countdown()
        {
            try
            {
                IsTickAvailable = true;
                // The sound starts, then 3, 2 and 1 are each shown for one interval, about three
                // seconds in total.
                audioPlayerService.Play("Audio.Countdown.mp3");

                CountdownTick = 3;
                await Task.Delay(IntervalTickBySec * 1000);

                CountdownTick = 2;
                await Task.Delay(IntervalTickBySec * 1000);

                CountdownTick = 1;
                await Task.Delay(IntervalTickBySec * 1000);
            }
            finally
            {
                // Clearing the flag here lets a later start request through even if the countdown
                // failed.
                IsTickAvailable = false;
            }
        }

        private async Task PreparePlayerToStartSession()
        {
            LoadingSessionViewModel loadViewModel = null;
            try
            {
                using (var dialog = await dialogService.ShowLoadingSessionAsync(LoadingSessionType.SettingUp))
                {
                    loadViewModel = dialog;
                    await Task.WhenAll(ItemSource.Select(async item =>
                    {
                        // The handler is attached before the session is set up, so a player that
                        // finishes during the race is always heard.
                        item.PlayerFinished += OnPlayerFinished;
                        await item.InitializeSessionAsync(resuscitationProtocolType);
                    }));
                }
            }
            finally
            {
                // If the dialog never opened, loadViewModel is still null and nothing is closed.
                loadViewModel?.GoBack.Execute();
            }
        }

        private void StartTick()
        {
            // Uses the same calendar conversion as OnUpdatedTick and OnStopGameAsync, so the times
            // they subtract are always converted the same way.
            startedSessionTime = DateTime.UtcNow.ConvertToGregorianCalendar();
            estimatedFinishTime = startedSessionTime + TickTime;

            // Xamarin.Forms keeps calling OnUpdatedTick every interval for as long as it returns
            // true.
            Device.StartTimer(TimeSpan.FromSeconds(IntervalTickBySec), OnUpdatedTick);
        }

        private void SetDefaultData()
        {
            // The full session length comes from the session time type held in the runtime values
            // service.
            TickTime = runtimeValuesService.SessionTimeType.GetTime();
            CanStartSession = true;
            IsSessionStarted = false;
        }

        /// <summary>
        /// Finished players sort first (true orders before false, as the sort is descending on
        /// IsFinished), then by descending score. Disappeared players get place 0 and do not use up
        /// a number, so the remaining places stay consecutive from 1.
        /// </summary>
        private void CalculateWinningPlaces()
        {
            var place = 1u;

            ItemSource
                .OrderByDescending(i => i.IsFinished)
                .ThenByDescending(i => i.TotalScore)
                .ForEach(i =>
                {
                    // Example: finished A, then disappeared C, then unfinished B, in that order,
                    // get places 1, 0 and 2.
                    i.Player.WinningPlace = i.IsDisappeared ? 0 : place++;
                });
        }

        private bool OnUpdatedTick()
        {
            // Returning false ends the timer, so the first tick after any stop shuts it down.
            if (!IsSessionStarted)
            {
                return false;
            }

            // Worked out again from the clock on each tick: a finish at 12:02:00 read at 12:01:45
            // leaves 15 s.
            TickTime = estimatedFinishTime - DateTime.UtcNow.ConvertToGregorianCalendar();

            // On expiry the stop command runs without a prompt, because no time is left, and the
            // timer ends.
            if (TickTime <= TimeSpan.Zero)
            {
                StopGameCommand.Execute();
                return false;
            }

            // Scores are refreshed once per interval, and only while the race is running.
            ItemSource.ForEach(player => player.UpdateScore());
            return true;
        }

        private void OnPlayerFinished(object sender, PlayerFinishedEventArgs e)
        {
            // The race stops only when the last player finishes; since all are finished,
            // OnStopGameAsync skips the confirmation.
            if (!ItemSource.All(i => i.IsFinished))
            {
                return;
            }
            StopGameCommand.Execute();
        }
        private void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            // Only the matching player is updated, and a message for an unknown device changes
            // nothing, but the disconnected flag is raised either way.
            ItemSource.FirstOrDefault(i => i.Player.Manikin.Id == message.Device.Id)?.DeviceStateUpdated();
            RaisePropertyChanged(nameof(IsAllDevicesDisconnected));

            // Leaves the race once every player has disappeared; this is also true when ItemSource
            // is empty.
            if (ItemSource.All(i => i.IsDisappeared))
            {
                BackToConnectionDevices().Forget();
            }
        }

        private async Task BackToConnectionDevices()
        {
            // Flags are cleared and handlers removed so the timer stops on its next tick and late
            // finishing events cannot trigger the stop and results path.
            IsSessionStarted = false;
            ItemSource.ForEach(item =>
            {
                item.IsSessionStarted = false;
                item.IsFinished = false;
                item.PlayerFinished -= OnPlayerFinished;
            });

            await dialogService.ShowComfirmAsync(Resources.RaceView_Race_Stopped, Resources.RaceView_Stop_Race, Resources.Go_Back, AlertObjectViewType.Manikin);
            // Runs only after the user has closed the confirmation dialog.
            phoneActionService.UnlockOrientation();

            // Closes views back to the training devices view, skipping the results view.
            await NavigationService.CloseToView<TrainingDevicesViewModel>();
        }

        #endregion
    }
}
