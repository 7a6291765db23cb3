/*
 * Runs one training session across several connected manikins at once, with each manikin driven by
 * its own AutoTrainingSessionItemViewModel held in ItemSource. InitializeManikins builds those
 * items. The preview, start, restart and stop handlers each walk the items in order, awaiting one
 * call at a time, and pause 500 ms before handing over to the base class or finishing. A messenger
 * subscription watches item state changes and executes the stop command once every connected item
 * shows results during a started session. SessionState and IsBusy are shared by all these
 * handlers, and IsBusy is cleared in finally blocks so the loading state ends even when a step
 * throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Ble;
using Xamarin.Forms;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms.Internals;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Training.Items;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Runtime;

namespace SkillReporter.Core.Presentation.ViewModels.Training
{
    public class AutoTrainingViewModel : BaseTrainingViewModel
    {
        /// <summary>
        /// Default title is the localized training title with an "Auto" prefix.
        /// </summary>
        private string _title = $"Auto {Resources.TrainingView_Title}";
        /// <summary>
        /// Held so Unsubscribe can release the subscription; it is null whenever no subscription is
        /// active.
        /// </summary>
        private MvxSubscriptionToken changedAutoSessionStateToken;
        private bool isStopingSession;

        public override string Title
        {
            get => _title;
            set
            {
                // An unchanged value, including null replaced by null, returns early so no
                // PropertyChanged is raised.
                if (string.Equals(_title,value,StringComparison.Ordinal))
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        public override string AnalyticsTitle => "Auto Training View";
        public override SessionTimeType SelectedTimeType
        {
            get => base.SelectedTimeType;
            set
            {
                // Each manikin counts its own session down from the chosen time.
                base.SelectedTimeType = value;
                // The cast relies on InitializeManikins filling ItemSource only with
                // AutoTrainingSessionItemViewModel; any other item type would throw here.
                ItemSource.Cast<AutoTrainingSessionItemViewModel>().ForEach(item => item.TimeType = value);
            }
        }
        public override TrainingView TrainingView => base.TrainingView;

        public AutoTrainingViewModel(
            IManikinsService manikinsService
            ,ISessionsService sessionsService
            ,IMvxMessenger mvxMessenger
            ,IRuntimeValuesService runtimeValuesService
            ,IDatabaseService databaseService
            ,ICrashAnalyticsService analyticsService
            ,IDialogService dialogService
            ,IGuidelinesService guidelinesService
            ,Services.EnvironmentConfiguration.IEnvironmentConfigurationService configurationService) : base(manikinsService, sessionsService, mvxMessenger, databaseService, analyticsService, dialogService, guidelinesService, configurationService,runtimeValuesService)
        {
        }

        protected override void InitializeManikins()
        {
            // With nothing connected it returns without touching ItemSource, so any earlier items
            // stay in place.
            if (!IsAnyDevicesConnected)
                return;

            var devices = ManikinsService.GetConnectedManikins(RuntimeValues.ConnectioneType);
            // With the HPCPR protocol, manikins with Little firmware are excluded from the session.
            // With any other protocol no manikin is excluded.
            ExcludedManikinDevices = SelectedProtocolType == ResuscitationProtocolType.HPCPR ? devices.Where(d => d.DeviceFirmwareType == Models.Devices.DeviceFirmwareType.Little) : Enumerable.Empty<ManikinDevice>();
            // DFU-mode and excluded devices are dropped, and the rest are sorted by their position
            // in ArrangedManikinId. A device absent from it gets -1 and comes first, so arranged
            // [B, A] with devices A, B, C yields C, B, A. When ArrangedManikinId is null every key
            // is null, and the stable OrderBy keeps the service's order.
            var connectedManikin = devices.Where(x => !x.IsInDFUMode).Except(ExcludedManikinDevices).OrderBy(d => RuntimeValues.ArrangedManikinId?.IndexOf(d.Id));

            // Every item shares CompletingSessionTokenSource.Token and the protocol selected at
            // build time.
            var items = connectedManikin.Select(manikin => new AutoTrainingSessionItemViewModel(manikin, SettingService, ManikinsService, AnalyticsService, GuidelinesService, DialogService, DatabaseService, SessionsService, NavigationService, MvxMessenger, CompletingSessionTokenSource.Token,RuntimeValues, SelectedProtocolType));
            ItemSource.SwitchTo(items);

            // IsManikinSingle depends on the item list, so it is raised only after SwitchTo
            // replaces it.
            RaisePropertyChanged(() => IsManikinSingle);
            
            // With a single item, that item receives both the IsFirst and IsLast flags.
            ItemSource?.FirstOrDefault()?.Do(i => i.IsFirst = true);
            ItemSource?.LastOrDefault()?.Do(i => i.IsLast = true);
        }

        public override void ViewAppearing()
        {
            RaisePropertyChanged(() => CanStartSession);
            // A null message runs the same all-results check, so returning to a started session
            // whose connected items already show results stops it at once.
            OnChangedAutoSessionStateMessage(null);

            base.ViewAppearing();
        }

        protected override void UnsubscribeToCharacteristics()
        {
            // While a session is started the base unsubscription is skipped, so characteristic
            // data keeps arriving.
            if (SessionState == SessionState.Started)
                return;

            base.UnsubscribeToCharacteristics();
        }

        protected override async Task OnStartSessionAsync()
        {
            // The state is set before anything is awaited.
            SessionState = SessionState.Starting;
            try
            {
                LoadingText = Resources.LoadingSessionView_Loading;
                IsBusy = true;
                // Preview is stopped before any item starts its main session.
                await StopPreviewSessionCommand.ExecuteAsync();

                // Connected items are started one after another. Disconnected items are not
                // started; they only have their connection display refreshed with true.
                foreach (var item in ItemSource)
                    if (item.IsManikinConnected)
                    {
                        item.IsMainSessionStarted = true;
                        await item.StartSessionAsync();
                    }
                    else item.UpdateConnectionState(true);
                
                await Task.Delay(500);
                
                await base.OnStartSessionAsync();
            }
            catch (Exception exception)
            {
                // In debug builds the exception message and stack trace are shown in a dialog, and
                // IsBusy is cleared first so the loading state is off while it is displayed.
                if (IsDebug)
                {
                    IsBusy = false;
                    await DialogService.ShowComfirmAsync(Resources.Warning, "OnStartSessionAsync Debug message " + Environment.NewLine + " " + exception.Message + " " + Environment.NewLine + " " + exception.StackTrace, Resources.Okay, AlertObjectViewType.Warning);
                }
                AnalyticsService.TrackError(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }
        protected override async Task OnStopSessionAsync()
        {
            // Captured before the Stopping guard so the catch block can restore it.
            var previousState = SessionState;
            try
            {
                // A second stop request during a stop returns immediately, and the finally block
                // still clears IsBusy.
                if (SessionState == SessionState.Stopping)
                    return;

                SessionState = SessionState.Stopping;
                LoadingText = Resources.LoadingSessionView_Loading_Results;
                IsBusy = true;
                await base.OnStopSessionAsync();

                // If no connected item has results, nothing was recorded. The empty stop runs
                // instead, and it returns to preview without opening results.
                if (!ItemSource.Any(item => item.IsManikinConnected && item.SessionData.HasResults()))
                {
                    await StopEmptySessionAsync();
                    return;
                }
                
                // Every item is stopped, connected or not.
                foreach (var manikin in ItemSource)
                    await manikin.StopSessionAsync(false);

                await Task.Delay(500);

                // Scores are awaited item by item. Statistics updates are added to the queue
                // rather than awaited here, and the queue is handed to NavigateToResult.
                TaskQueue taskQueue = new TaskQueue();
                foreach (var item in ItemSource)
                {
                    await item.UpdateSessionScoreAsync();

                    taskQueue.Add(item.UpdateSessionStatisticsAsync, false);
                }

                SetDefaultData(true, true);

                await NavigateToResult(taskQueue);

                // Once NavigateToResult returns, every item is reset to the Session state with no
                // main session, ready for the next run.
                ItemSource.Cast<AutoTrainingSessionItemViewModel>().ForEach(item =>
                {
                    item.IsMainSessionStarted = false;
                    item.State = AutoTrainingItemState.Session;
                });
            }
            catch (Exception exception)
            {
                // The earlier state is restored only while still Stopping, so a state changed
                // elsewhere in the meantime is kept.
                if (SessionState == SessionState.Stopping)
                    SessionState = previousState;
                AnalyticsService.TrackError(exception);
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

                // Only connected items start a preview, and they are awaited in turn.
                foreach (var manikin in ItemSource.Where(manikin => manikin.IsManikinConnected))
                    await manikin.StartPrewSessionAsync();
                
                await Task.Delay(500);
            }
            catch (Exception exception)
            {
                SessionState = SessionState.None;
                // Records that starting the preview failed.
                IsPreviewSessionCrashed = true;
                AnalyticsService.TrackError(exception);
            }
            finally
            {
                SessionState = SessionState.Preview;
                IsBusy = false;
            }
        }
        protected override async Task OnRestartSessionAsync()
        {
            // The base restart runs before the user is asked to confirm.
            await base.OnRestartSessionAsync();

            var result = await DialogService.ShowPromptAsync(Resources.DialogView_Restart_Title, Resources.DialogView_Restart_Message, Resources.Restart, Resources.Cancel, AlertObjectViewType.Restart);

            // Any answer other than Positive leaves the items and state untouched.
            if (result == ResultAlertType.Positive)
            {
                try
                {
                    LoadingText = Resources.LoadingSessionView_Loading;
                    IsBusy = true;

                    // Every item is restarted, including disconnected ones, but only connected
                    // items are started again afterwards.
                    foreach (var item in ItemSource.Cast<AutoTrainingSessionItemViewModel>())
                        await item.RestartSession();

                    await Task.Delay(500);

                    SetDefaultData(true, false);

                    // Each start is awaited in turn before the state is set to Started.
                    foreach (var item in ItemSource.Where(manikin => manikin.IsManikinConnected))
                        await item.StartSessionAsync();

                    await Task.Delay(500);
                }
                finally
                {
                    // Started is set in finally, so it holds even if a restart or start throws.
                    // Because there is no catch, that exception still reaches the caller.
                    SessionState = SessionState.Started;
                    IsBusy = false;
                }
            }
        }

        protected override void Subscribe()
        {
            // The auto-state subscription is taken before the base subscriptions.
            changedAutoSessionStateToken = MvxMessenger.Subscribe<ChangedAutoSessionStateMessage>(OnChangedAutoSessionStateMessage);
            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            // The null check lets Unsubscribe run more than once without calling the messenger
            // again.
            if (changedAutoSessionStateToken != null)
            {
                MvxMessenger.Unsubscribe<ChangedAutoSessionStateMessage>(changedAutoSessionStateToken);
                changedAutoSessionStateToken.Dispose();
                changedAutoSessionStateToken = null;
            }
            base.Unsubscribe();
        }

        protected override async Task StopEmptySessionAsync()
        {
            await base.StopEmptySessionAsync();
            // After an empty stop the view goes back to preview through the preview command
            // instead of opening results.
            await StartPreviewSessionCommand.ExecuteAsync();
        }

        private void OnChangedAutoSessionStateMessage(ChangedAutoSessionStateMessage obj)
        {
            // Messages arriving outside the Started state, including during Stopping, are ignored.
            if (SessionState != SessionState.Started) return;
            // All is true on an empty sequence, so if no item is connected any state message stops
            // the session.
            if (ItemSource.Cast<AutoTrainingSessionItemViewModel>().Where(i => i.IsManikinConnected).All(i => i.State == AutoTrainingItemState.Result))
                StopSessionCommand.Execute();
        }
    }
}
