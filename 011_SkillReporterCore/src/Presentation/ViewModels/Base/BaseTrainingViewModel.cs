/*
 * Base view model for a training screen that runs live sessions on one or more manikins, each
 * shown as an item in ItemSource. A derived class fills ItemSource in InitializeManikins and
 * starts the preview session. Initialize then selects the first item, builds the protocol and time
 * spinners and applies the sound setting. After that, the SessionState setter is the central
 * switch: every change re-raises the dependent CanX and IsX flags and mirrors a started flag into
 * the shared runtime values. Device status messages from the messenger drive the rest: a manikin
 * that reconnects during preview gets its session restarted, and one that disappears can reset the
 * state or navigate away. CurrentPosition and SelectedRealTimeResultItem keep the selected tab in
 * step with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.AedControl;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Core.Presentation.ViewModels.Learner;
using SkillReporter.Core.Presentation.ViewModels.Training.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.Internals;
using INavigationService = SkillReporter.Core.Presentation.Navigation.INavigationService;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    /// <summary>
    /// Abstract base for training screens. The start, stop and restart handlers here only record
    /// analytics (start also moves the state to Started), so derived classes override them to do
    /// the real work.
    /// </summary>
    public abstract class BaseTrainingViewModel : MvxNestableViewModel<BaseTrainingParameter>
    {
        bool isPreviewSession;
        bool isSoundTurnedOn;
        bool isSessionStarted;
        bool isTimelineActive;
        bool isAedControlEnable;

        /// <summary>
        /// Index in ItemSource of the selected tab. It is kept equal to the position of
        /// selectedRealTimeResultItem by the two setters that write each other.
        /// </summary>
        int currentPosition;
        MvxAsyncCommand fakeShockCommand;

        bool isSoundSupported;
        string loadingText;
        SessionState sessionState;
        TimeSpan tickTime;

        CprType selectedCprType;
        SessionTimeType selectedTimeType;
        ResuscitationProtocolType selectedProtocolType;
        SpinnerModel protocolTypeSpinnerModel;
        SpinnerModel timeTypeSpinnerModel;
        BaseTrainingSessionItemViewModel selectedRealTimeResultItem;
        IEnumerable<ManikinDevice> excludedManikinDevices;
        bool isPreviewSessionCrashed;
        /// <summary>
        /// Token for the device status subscription. Unsubscribe releases it and nulls it, so a
        /// second Unsubscribe call does nothing.
        /// </summary>
        MvxSubscriptionToken updateDeviceStatusMessageToken;
        /// <summary>
        /// Nested AED control view model. It stays null until InitializeAedControl runs, and
        /// ViewAppeared forwards to it only when it exists.
        /// </summary>
        AedControlViewModel aedControlViewModel;
        string title = Resources.TrainingView_Title;

        public BaseTrainingViewModel(IManikinsService manikinsService,
                                     ISessionsService sessionsService,
                                     IMvxMessenger mvxMessenger,
                                     IDatabaseService databaseService,
                                     ICrashAnalyticsService analyticsService,
                                     IDialogService dialogService,
                                     IGuidelinesService guidelinesService,
                                     IEnvironmentConfigurationService configurationService,
                                     IRuntimeValuesService runtimeValuesService)
        {
            ManikinsService = manikinsService;
            SessionsService = sessionsService;
            MvxMessenger = mvxMessenger;
            DatabaseService = databaseService;
            AnalyticsService = analyticsService;
            DialogService = dialogService;
            GuidelinesService = guidelinesService;
            ConfigurationService = configurationService;

            RuntimeValues = runtimeValuesService;

            // Created once and never replaced. It is cancelled on back navigation and when every
            // manikin disconnects, so after the first cancellation every token taken from it is
            // already cancelled.
            CompletingSessionTokenSource = new CancellationTokenSource();

            // CanExecute predicates are evaluated when queried. Start needs Preview state plus a
            // connected device, preview and sound need a connected device, and restart needs a
            // started session.
            StartSessionCommand = new MvxAsyncCommand(OnStartSessionAsync, () => CanStartSession);
            StopSessionCommand = new MvxAsyncCommand(OnStopSessionAsync);
            StartPreviewSessionCommand = new MvxAsyncCommand(OnStartPreviewSessionAsync, () => IsAnyDevicesConnected);
            StopPreviewSessionCommand = new MvxAsyncCommand(OnStopPreviewSessionAsync);
            RestartSessionCommand = new MvxAsyncCommand(OnRestartSessionAsync, () => SessionState == SessionState.Started);
            SwitchSoundCommand = new MvxAsyncCommand(OnSwitchSoundAsync, () => IsAnyDevicesConnected);
            ShowTimelineCommand = new MvxCommand(OnShowTimeline);
            SelectRealTimeResultItemCommand = new MvxCommand<BaseTrainingSessionItemViewModel>(OnSelectRealTimeResultItem);
            ShowAedControlCommand = new MvxCommand(OnShowAedControl);
            TogglTrainingViewCommand = new MvxCommand(OnTogglTrainingView);

            NavigateToManikinsCommand = new MvxAsyncCommand(OnNavigateToManikinsAsync);
            SetUpCommand = new MvxAsyncCommand(OnSetUpAsync);
            LearnMoreCommand = new MvxAsyncCommand(OnLearnMoreAsync);
            FakeShockCommand = new MvxAsyncCommand(OnFakeShockAsync);

            // Initial loading message shown until a derived screen changes it.
            LoadingText = Resources.LoadingSessionView_Loading;
        }

        /// <summary>
        /// Must populate ItemSource. Initialize calls it before selecting the first tab and before
        /// the protocol list is built from the items' firmware types.
        /// </summary>
        protected abstract void InitializeManikins();

        /// <summary>
        /// Runs through StartPreviewSessionCommand, including the automatic start from
        /// ViewAppearing.
        /// </summary>
        protected abstract Task OnStartPreviewSessionAsync();

        /// <summary>
        /// TabWillChange carries the previously selected item and is raised only for user taps.
        /// TabChanged carries the new item after every selection change. Both are invoked on the
        /// main thread.
        /// </summary>
        public event EventHandler<TrainingSessionEventArgs> TabWillChange;
        public event EventHandler<TrainingSessionEventArgs> TabChanged;

        public override string Title
        {
            get => title;
            set
            {
                // The static string.Equals treats two nulls as equal and does not throw on a null
                // title.
                if (string.Equals(title, value))
                    return;

                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        public override string AnalyticsTitle
        {
            // Fixed screen name passed as the first argument of every analytics event raised in
            // this class.
            get => "Training View";
        }

        public MvxObservableCollection<BaseTrainingSessionItemViewModel> ItemSource { get; } = new MvxObservableCollection<BaseTrainingSessionItemViewModel>();

        public MvxObservableCollection<SpinnerModel> ProtocolsItemSource { get; } = new MvxObservableCollection<SpinnerModel>();

        public MvxObservableCollection<SpinnerModel> TimeTypeItemSource { get; } = new MvxObservableCollection<SpinnerModel>();

        /// <summary>
        /// True only while a preview or a main session is live.
        /// </summary>
        public bool IsAnySessionsRunning => SessionState is SessionState.Preview or SessionState.Started;

        /// <summary>
        /// Back is blocked while the preview initialises and while a session is starting, running,
        /// stopping or stopped. None, Preview and any state not listed allow it.
        /// </summary>
        public override bool CanBackCommand => SessionState != SessionState.PreviewInitializing && SessionState != SessionState.Started && SessionState != SessionState.Starting && SessionState != SessionState.Stopping && SessionState != SessionState.Stopped;
        public bool CanStartSession => SessionState == SessionState.Preview && IsAnyDevicesConnected;

        /// <summary>
        /// Asks the manikins service on every read, so the value can change without a notification.
        /// That is why the state setter and the device handlers raise it explicitly.
        /// </summary>
        public bool IsAnyDevicesConnected
        {
            get
            {
                var connectedManikins = ManikinsService.GetConnectedManikins(RuntimeValues.ConnectioneType);
                return connectedManikins != null && connectedManikins.Any();
            }
        }

        public bool IsPreviewSession => SessionState == SessionState.Preview || SessionState == SessionState.PreviewInitializing;

        /// <summary>
        /// Every state change re-raises all flags derived from the state, so bindings for buttons,
        /// arrows and back navigation refresh together.
        /// </summary>
        public virtual SessionState SessionState
        {
            get => sessionState;
            set
            {
                if (sessionState == value)
                    return;

                SetProperty(ref sessionState, value);
                // Shared runtime flag that is true only in Started, so code outside this view
                // model can see whether a main session is running.
                RuntimeValues.IsSessionStarted = value == SessionState.Started;
                RaisePropertyChanged(() => IsArrowAvailable);
                RaisePropertyChanged(() => CanChangeSessionSettings);
                RaisePropertyChanged(() => IsProtocolEnabled);
                RaisePropertyChanged(() => CanStartSession);
                RaisePropertyChanged(() => CanBackCommand);
                RaisePropertyChanged(() => IsAnyDevicesConnected);
                RaisePropertyChanged(() => IsAnySessionsRunning);
                RaisePropertyChanged(() => IsProtocolArrowAvailalbe);
                RaisePropertyChanged(() => IsPreviewSession);
            }
        }

        public bool IsSoundTurnedOn
        {
            get => isSoundTurnedOn;
            set
            {
                if (isSoundTurnedOn == value)
                    return;

                SetProperty(ref isSoundTurnedOn, value);
            }
        }

        /// <summary>
        /// Derived from the items' firmware types. Initialize raises it once, after
        /// InitializeManikins has filled ItemSource.
        /// </summary>
        public bool IsSoundSupported => ItemSource.Any(item => item.Manikin.DeviceFirmwareType == DeviceFirmwareType.Resusci);

        /// <summary>
        /// Settings can be changed only while previewing with a connected device.
        /// </summary>
        public bool CanChangeSessionSettings => SessionState != SessionState.Started && CanStartSession;

        public bool IsArrowAvailable => SessionState != SessionState.Started && IsAnyDevicesConnected;

        /// <summary>
        /// The protocol arrow needs a startable preview and more than one protocol choice.
        /// </summary>
        public bool IsProtocolArrowAvailalbe => CanStartSession && IsProtocolEnabled && SessionState == SessionState.Preview;

        public bool IsTimelineActive
        {
            get => isTimelineActive;
            set
            {
                if (isTimelineActive == value)
                    return;

                // SetProperty returns true only when the value changed, so the button visibility
                // is re-raised only on a real toggle.
                if (SetProperty(ref isTimelineActive, value))
                {
                    RaisePropertyChanged(() => IsTrainingViewButtonVisible);
                }
            }
        }

        /// <summary>
        /// Selecting a spinner entry cascades: its EnumValue sets SelectedTimeType, which then
        /// resets TickTime.
        /// </summary>
        public SpinnerModel TimeTypeSpinnerModel
        {
            get => timeTypeSpinnerModel;
            set
            {
                if (Equals(timeTypeSpinnerModel, value))
                    return;

                SetProperty(ref timeTypeSpinnerModel, value);
                SelectedTimeType = (SessionTimeType)value.EnumValue;
            }
        }

        /// <summary>
        /// Virtual so derived screens can react to period changes. Equal values return early and
        /// leave TickTime untouched.
        /// </summary>
        public virtual SessionTimeType SelectedTimeType
        {
            get => selectedTimeType;
            set
            {
                if (selectedTimeType == value)
                    return;

                SetProperty(ref selectedTimeType, value);
                // TickTime is reset to the full span that the GetTime extension gives for the
                // chosen period.
                TickTime = selectedTimeType.GetTime();
            }
        }

        public SpinnerModel ProtocolTypeSpinnerModel
        {
            get => protocolTypeSpinnerModel;
            set
            {
                if (Equals(protocolTypeSpinnerModel, value))
                    return;

                // The protocol is derived from the spinner only when the spinner model actually
                // changed.
                if (SetProperty(ref protocolTypeSpinnerModel, value))
                    SelectedProtocolType = (ResuscitationProtocolType)value.EnumValue;
            }
        }


        /// <summary>
        /// A protocol change is pushed to the runtime values, to every item and to the persisted
        /// user setting.
        /// </summary>
        public ResuscitationProtocolType SelectedProtocolType
        {
            get => selectedProtocolType;
            set
            {
                if (selectedProtocolType == value)
                    return;

                if (SetProperty(ref selectedProtocolType, value))
                {
                    RuntimeValues.ResuscitationProtocolType = value;
                    RaisePropertyChanged(() => IsCompressionsAvailable);
                    // Raised so the bound spinner re-reads its model after a protocol is set
                    // directly, for example from Prepare.
                    RaisePropertyChanged(() => ProtocolTypeSpinnerModel);

                    // ForEach here is the Xamarin.Forms.Internals extension and runs synchronously
                    // over the current items.
                    ItemSource.ForEach(item =>
                                       {
                                           item.Protocol = value;
                                       });

                    SettingService.SessionProtocolType = value;
                    // The database write runs with Forget, so the setter returns before the
                    // setting is saved.
                    DatabaseService.UpdateUserSettingAsync(SettingService.UserSetting).Forget();
                }
            }
        }

        public CprType CprType
        {
            get => selectedCprType;
            set
            {
                if (selectedCprType == value)
                    return;

                SetProperty(ref selectedCprType, value);
            }
        }

        public string LoadingText
        {
            get => loadingText;
            set
            {
                if (string.Equals(loadingText, value))
                    return;

                SetProperty(ref loadingText, value);
            }
        }

        /// <summary>
        /// CurrentPosition and SelectedRealTimeResultItem write each other, and the recursion ends
        /// because both setters return early on equal values. For example, setting position 2
        /// selects item 2, whose setter assigns CurrentPosition = 2 again, and that call returns at
        /// once.
        /// </summary>
        public int CurrentPosition
        {
            get => currentPosition;
            set
            {
                if (currentPosition == value)
                    return;

                if (SetProperty(ref currentPosition, value))
                {
                    // ElementAtOrDefault yields null for a position outside ItemSource, so an
                    // out-of-range index moves the position but keeps the old selection.
                    var item = ItemSource?.ElementAtOrDefault(value);
                    if (item != null)
                        SelectedRealTimeResultItem = item;
                }
            }
        }

        public BaseTrainingSessionItemViewModel SelectedRealTimeResultItem
        {
            get => selectedRealTimeResultItem;
            set
            {
                if (Equals(selectedRealTimeResultItem, value))
                    return;

                if (SetProperty(ref selectedRealTimeResultItem, value))
                {
                    // The tab change event is marshalled to the main thread because handlers
                    // update views.
                    InvokeOnMainThread(() => TabChanged?.Invoke(this, new TrainingSessionEventArgs(value)));
                    if (ItemSource != null)
                    {
                        // Walks every item, clears IsSelected on all but the chosen one (reference
                        // comparison), and records the chosen item's index.
                        var position = 0;
                        foreach (var item in ItemSource)
                        {
                            if (item != selectedRealTimeResultItem)
                            {
                                item.IsSelected = false;
                            }
                            else
                            {
                                item.IsSelected = true;
                                CurrentPosition = position;
                            }

                            position++;
                        }
                    }
                }
            }
        }

        public bool IsManikinSingle => ItemSource?.Count == 1;

        /// <summary>
        /// Compressions, CPR and HPCPR count as compression protocols. Ventilations does not.
        /// </summary>
        public bool IsCompressionsAvailable => SelectedProtocolType == ResuscitationProtocolType.Compressions ||
                                               SelectedProtocolType == ResuscitationProtocolType.CPR ||
                                               SelectedProtocolType == ResuscitationProtocolType.HPCPR;

        /// <summary>
        /// Countdown value that is reset to the selected period by SelectedTimeType and by
        /// SetDefaultData.
        /// </summary>
        public virtual TimeSpan TickTime
        {
            get => tickTime;
            set
            {
                if (TimeSpan.Equals(tickTime, value))
                    return;

                SetProperty(ref tickTime, value);
            }
        }

        /// <summary>
        /// Read from the shared runtime values, which OnTogglTrainingView flips.
        /// </summary>
        public virtual TrainingView TrainingView => RuntimeValues.TrainingView;

        /// <summary>
        /// Hidden on phones, for learner users and while the timeline is shown. The
        /// IsTimelineActive setter re-raises it.
        /// </summary>
        public bool IsTrainingViewButtonVisible => DeviceInfo.Idiom != DeviceIdiom.Phone && IsUserAuthorized && !IsTimelineActive;

        public bool IsAedControlEnable
        {
            get => isAedControlEnable;
            set
            {
                if (isAedControlEnable == value)
                    return;

                SetProperty(ref isAedControlEnable, value);
            }
        }

        /// <summary>
        /// Re-raised when the AED panel is toggled and when an AED device status message arrives.
        /// </summary>
        public bool IsAnyAedDevice => ManikinsService.GetScannedAedDevices().Any();

        public bool IsTimelineAvailable => SettingService.IsProUser || ConfigurationService.Configuration.SubscriptionVersion.IsProVersion();

        public bool IsAedSupported => DeviceInfo.Idiom != DeviceIdiom.Desktop && IsUserAuthorized && !ConfigurationService.Configuration.IsRQI;

        /// <summary>
        /// Any user who is not a learner counts as authorised.
        /// </summary>
        public bool IsUserAuthorized => !SettingService.IsLearnerUser;

        /// <summary>
        /// A protocol choice is offered only when the list holds more than one entry and settings
        /// can be changed.
        /// </summary>
        public bool IsProtocolEnabled => ProtocolsItemSource?.Count > 1 && CanChangeSessionSettings;

        /// <summary>
        /// Needs both the shock feature flag and the debug flag from the base class.
        /// </summary>
        public bool IsFakeShockAvailable => RuntimeValues.FeatureFlags.IsShockEnabled && IsDebug;

        /// <summary>
        /// Yields an empty sequence rather than null when ItemSource is null.
        /// </summary>
        public IEnumerable<ManikinDevice> TrainingDevices => ItemSource?.Select(d => d.Manikin) ?? Enumerable.Empty<ManikinDevice>();

        /// <summary>
        /// Order matters here. Items must exist before the first tab is chosen and IsSoundSupported
        /// is raised, and InitalizeSettingsData reads both the items and the protocol set in
        /// Prepare.
        /// </summary>
        public override async Task Initialize()
        {
            RuntimeValues.IsSessionFinished = false;
            InitializeManikins();
            SelectedRealTimeResultItem = ItemSource.FirstOrDefault();
            await RaisePropertyChanged(() => IsSoundSupported);
            await InitalizeSettingsData();
            await base.Initialize();
        }

        /// <summary>
        /// Runs before Initialize, so the protocol and time type are already set when
        /// InitalizeSettingsData picks the matching spinner entries. Setting the protocol here also
        /// writes the runtime value and the user setting.
        /// </summary>
        public override void Prepare(BaseTrainingParameter parameter)
        {
            SelectedProtocolType = parameter.Protocol;

            // Default period. Setting it also sets TickTime through the SelectedTimeType setter.
            SelectedTimeType = SessionTimeType.TwoMinutes;
        }

        /// <summary>
        /// Restarts the preview automatically on return to the view. This needs items, no live
        /// session, a connected device, no recorded preview crash, and a session not marked
        /// finished.
        /// </summary>
        public override void ViewAppearing()
        {
            if (ItemSource.Count > 0 && SessionState != SessionState.Started && SessionState != SessionState.Preview &&
                IsAnyDevicesConnected && !IsPreviewSessionCrashed && !RuntimeValues.IsSessionFinished)
            {
                if (ItemSource.Any(d => !d.IsManikinConnected))
                {
                    // Items already disconnected go through disappearance handling first, so their
                    // state reflects the loss before the preview restarts.
                    ItemSource.Where(d => !d.IsManikinConnected).ForEach(d => HandleDeviceDisappearing(d));
                }

                // Not awaited, so appearing continues while the preview starts.
                StartPreviewSessionCommand.ExecuteAsync().Forget();
            }

            base.ViewAppearing();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            aedControlViewModel?.ViewAppeared();
        }

        public void InitializeAedControl(string aedControlId)
        {
            aedControlViewModel = (AedControlViewModel)SetContent(typeof(AedControlViewModel), aedControlId, false);
        }

        /// <summary>
        /// Stops any live session before leaving, and shows busy for the duration. The busy flag is
        /// cleared in finally, but because navigation follows the finally block, an exception from
        /// a stop command skips navigation.
        /// </summary>
        protected override async Task OnGoBackAsync()
        {
            try
            {
                IsBusy = true;
                // Cancelled first, so pending completion work sees the cancellation before the
                // stop commands run.
                CompletingSessionTokenSource.Cancel();

                if (SessionState == SessionState.Preview)
                    await StopPreviewSessionCommand.ExecuteAsync();

                // Checked separately after the preview stop, because the state is read again after
                // each await.
                if (SessionState == SessionState.Started)
                    await StopSessionCommand.ExecuteAsync();
            }
            finally
            {
                IsBusy = false;
            }

            // Learners go back through the base navigation. Other users close back to the training
            // devices screen.
            if (!IsUserAuthorized)
            {
                await base.OnGoBackAsync();
            }
            else
            {
                await NavigationService.CloseToView<TrainingDevicesViewModel>();
            }
        }

        /// <summary>
        /// Subscribes to device status messages and to every item's characteristics before the base
        /// subscriptions.
        /// </summary>
        protected override void Subscribe()
        {
            updateDeviceStatusMessageToken = MvxMessenger.Subscribe<UpdateDeviceStatusMessage>(OnUpdateDeviceStatusMessage);
            SubscribeToCharacteristics();
            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            if (updateDeviceStatusMessageToken != null)
            {
                MvxMessenger.Unsubscribe<UpdateDeviceStatusMessage>(updateDeviceStatusMessageToken);
                updateDeviceStatusMessageToken.Dispose();
                updateDeviceStatusMessageToken = null;
            }

            UnsubscribeToCharacteristics();
            base.Unsubscribe();
        }

        protected virtual void SubscribeToCharacteristics()
        {
            // Each item's characteristic subscription is started without awaiting, so the items
            // subscribe concurrently.
            ItemSource.ForEach(item => item.SubscribeToCharacteristicsAsync().Forget());
        }

        protected virtual void UnsubscribeToCharacteristics()
        {
            ItemSource.ForEach(item => item.UnsubscribeToCharacteristics());
        }

        public MvxAsyncCommand StartSessionCommand { get; }

        public MvxAsyncCommand StartPreviewSessionCommand { get; }

        public MvxAsyncCommand StopSessionCommand { get; }

        public MvxAsyncCommand StopPreviewSessionCommand { get; }

        public MvxCommand ShowTimelineCommand { get; }

        public MvxCommand<BaseTrainingSessionItemViewModel> SelectRealTimeResultItemCommand { get; }

        public MvxAsyncCommand SwitchSoundCommand { get; }

        public MvxAsyncCommand RestartSessionCommand { get; }

        public MvxCommand TogglTrainingViewCommand { get; }

        /// <summary>
        /// Base restart only records the tap. A derived screen supplies the actual restart.
        /// </summary>
        protected virtual Task OnRestartSessionAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Restart Button", EventType.Click);

            return Task.CompletedTask;
        }

        /// <summary>
        /// With wipeall false, only TickTime is reset, which is how the preview stop uses it. With
        /// wipeall true, the timeline is also hidden, and the state becomes Stopped when
        /// isSessionStopped is true.
        /// </summary>
        protected virtual void SetDefaultData(bool wipeall = true, bool isSessionStopped = true)
        {
            TickTime = SelectedTimeType.GetTime();
            if (wipeall)
            {
                if (isSessionStopped)
                {
                    SessionState = SessionState.Stopped;
                }

                IsTimelineActive = false;
            }
        }

        /// <summary>
        /// Stops every item one after another with a false argument, waits 500 ms, then resets to
        /// Stopped with the timeline hidden.
        /// </summary>
        protected virtual async Task StopEmptySessionAsync()
        {
            foreach (var item in ItemSource)
            {
                item.IsMainSessionStarted = false;
                await item.StopSessionAsync(false);
            }

            await Task.Delay(500);

            SetDefaultData(true, true);
        }

        public MvxCommand ShowAedControlCommand { get; }

        public MvxAsyncCommand NavigateToManikinsCommand { get; }

        public MvxAsyncCommand SetUpCommand { get; }

        public MvxAsyncCommand LearnMoreCommand { get; }

        public MvxAsyncCommand FakeShockCommand
        {
            get => fakeShockCommand;
            set
            {
                if (Equals(fakeShockCommand, value))
                    return;

                fakeShockCommand = value;
                RaisePropertyChanged(() => FakeShockCommand);
            }
        }

        /// <summary>
        /// Shared cancellation for session completion work. Derived classes read tokens from it.
        /// </summary>
        protected CancellationTokenSource CompletingSessionTokenSource { get; }

        protected IEnumerable<ManikinDevice> ExcludedManikinDevices
        {
            get => excludedManikinDevices;
            set
            {
                if (Equals(excludedManikinDevices, value))
                    return;

                excludedManikinDevices = value;
                RaisePropertyChanged(() => ExcludedManikinDevices);
            }
        }

        protected bool IsPreviewSessionCrashed
        {
            get => isPreviewSessionCrashed;
            set
            {
                if (isPreviewSessionCrashed == value)
                    return;

                isPreviewSessionCrashed = value;
                RaisePropertyChanged(() => IsPreviewSessionCrashed);
            }
        }

        protected IManikinsService ManikinsService { get; }

        protected ISessionsService SessionsService { get; }

        protected IMvxMessenger MvxMessenger { get; }

        protected IDatabaseService DatabaseService { get; }

        protected ICrashAnalyticsService AnalyticsService { get; }

        protected IDialogService DialogService { get; }

        protected IGuidelinesService GuidelinesService { get; }

        protected IEnvironmentConfigurationService ConfigurationService { get; }

        protected IRuntimeValuesService RuntimeValues { get; }

        /// <summary>
        /// Picks the result screen. A single item with results and no crash goes to session
        /// details. Anything else goes to the multi-session results. Pending tasks are awaited
        /// before the single-item navigation, but are only started without waiting in the multi
        /// case, and the queue is handed to that screen.
        /// </summary>
        protected async Task NavigateToResult(TaskQueue pendingTasks = null)
        {
            var sessionDataModels = ItemSource.Select(item => item.SessionData);

            // A missing SessionData counts as a crashed device and forces the multi-session path.
            var hasCrashDevices = ItemSource.Any(i => i.SessionData == null || i.SessionData.HasDisconnectedPerSession);

            // Two manikins always take the multi-session path, even when both have results,
            // because the count must be exactly one.
            if (sessionDataModels.Count() == 1 && sessionDataModels.FirstOrDefault().HasResults() && !hasCrashDevices)
            {
                if (pendingTasks?.HaveTask ?? false)
                    await pendingTasks.Execute();

                var realTimeSessionModel = sessionDataModels.FirstOrDefault();
                await NavigationService.NavigateSessionDetailsAsync(realTimeSessionModel, Resources.TrainingView_Title, true);
            }
            else
            {
                if (pendingTasks?.HaveTask ?? false)
                    pendingTasks.Execute().Forget();

                await NavigationService.NavigateMultiSessionResultsAsync(sessionDataModels, pendingTasks);
            }
        }

        /// <summary>
        /// Item preview stops are started without awaiting, TickTime is reset without changing the
        /// state, and then the service aborts the session for all training devices. Errors are
        /// logged and not rethrown.
        /// </summary>
        async Task OnStopPreviewSessionAsync()
        {
            try
            {
                ItemSource.ForEach(item => item.StopPreviewSessionAsync());

                SetDefaultData(false);

                await SessionsService.AbortSessionAsync(TrainingDevices);
            }
            catch (Exception e)
            {
                AnalyticsService.TrackError(e);
            }
        }
        /// <summary>
        /// Flips the local flag, mirrors it into the runtime values (which InitalizeSettingsData
        /// reads on the next visit), then sends it to the connected manikins.
        /// </summary>
        async Task OnSwitchSoundAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Switch Sound Button", EventType.Click);
            IsSoundTurnedOn = !IsSoundTurnedOn;
            RuntimeValues.IsSoundTurnedOn = IsSoundTurnedOn;
            await ManikinsService.ChangeSoundAsync(RuntimeValues.ConnectioneType, IsSoundTurnedOn);
        }

        /// <summary>
        /// Marks the session Started and clears the crash flag, then tracks a start for each
        /// connected manikin without awaiting.
        /// </summary>
        protected virtual Task OnStartSessionAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Start Session Button", EventType.Click, ItemSource.Count.ToString());
            SessionState = SessionState.Started;
            IsPreviewSessionCrashed = false;

            ManikinsService.GetConnectedManikins(RuntimeValues.ConnectioneType).ForEach(d => TrackStart(d).Forget());

            return Task.CompletedTask;
        }

        protected virtual Task OnStopSessionAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "End Session Button", EventType.Click);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Manual sessions report a duration of 0. Other periods report the TotalSeconds of their
        /// GetTime span, so a two-minute span gives 120.
        /// </summary>
        protected Task TrackStart(ManikinDevice manikinDevice)
        {
            var sessionDurationSeconds = SelectedTimeType == SessionTimeType.Manual ? 0 : SelectedTimeType.GetTime().TotalSeconds;
            // A new session id is generated for the manikin before its start is tracked.
            ManikinsService.GenerateNewSessionId(manikinDevice);
            // Looks up the manikin's extra data by id. The result is null when no entry matches,
            // and is passed on as is.
            var deviceData = ManikinsService.DevicesExtraData.FirstOrDefault(d => d.Device.Id == manikinDevice.Id);
            return AnalyticProvider.TrackStartSession(deviceData, sessionDurationSeconds, SelectedProtocolType, SettingService.ChestCompressionTarget);
        }

        /// <summary>
        /// Toggles the timeline. Turning it on selects the first item. On phones the orientation is
        /// locked to landscape while the timeline is shown and unlocked when it is hidden.
        /// </summary>
        private void OnShowTimeline()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Toggle Timeline Button", EventType.Click);

            var firstItem = ItemSource?.FirstOrDefault();
            IsTimelineActive = !IsTimelineActive;

            if (IsTimelineActive && firstItem != null)
            {
                SelectedRealTimeResultItem = firstItem;
                SelectedRealTimeResultItem.IsSelected = true;
            }

            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                if (IsTimelineActive)
                {
                    CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
                }
                else
                {
                    CrossDeviceOrientation.Current.UnlockOrientation();
                }
            }
        }

        /// <summary>
        /// A tap on the already selected tab is ignored. Otherwise the previously selected item,
        /// found by its IsSelected flag, is announced through TabWillChange before the selection
        /// moves.
        /// </summary>
        void OnSelectRealTimeResultItem(BaseTrainingSessionItemViewModel trainingSessionItem)
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Manikin Tab Button", EventType.Click);
            if (trainingSessionItem == SelectedRealTimeResultItem)
                return;

            var previous = ItemSource.First(a => a.IsSelected);

            InvokeOnMainThread(() => TabWillChange?.Invoke(this, new TrainingSessionEventArgs(previous)));
            SelectedRealTimeResultItem = trainingSessionItem;
        }

        /// <summary>
        /// Switches the shared layout between Grid and Column. The TrainingView property reads this
        /// value.
        /// </summary>
        void OnTogglTrainingView()
        {
            RuntimeValues.TrainingView = TrainingView == TrainingView.Grid ? TrainingView.Column : TrainingView.Grid;
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Toggl View Button", EventType.Click);
        }

        async Task OnNavigateToManikinsAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Navigate To Connect Manikins", EventType.Click);

            // The condition reduces to IsUserAuthorized or IsAnyDevicesConnected. So a learner
            // with a connected device also goes back, and only a learner with none is sent to the
            // learner devices screen.
            if (IsUserAuthorized || IsAnyDevicesConnected && !IsUserAuthorized)
            {
                await GoBack.ExecuteAsync();
            }
            else
            {
                await NavigationService.CloseToView<LearnerDevicesViewModel>();
            }
        }

        /// <summary>
        /// Toggles the AED panel and re-raises IsAnyAedDevice so the panel reflects devices scanned
        /// since the last check.
        /// </summary>
        void OnShowAedControl()
        {
            IsAedControlEnable = !IsAedControlEnable;
            RaisePropertyChanged(() => IsAnyAedDevice);
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Show Aed Control", EventType.Click, IsAedControlEnable.ToString());
        }

        void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            // AED status messages refresh the AED availability even when the device is not one of
            // the training items.
            if (message.Device.DeviceFirmwareType == DeviceFirmwareType.Aed)
            {
                RaisePropertyChanged(() => IsAnyAedDevice);
            }

            var trainingDevice = ItemSource.FirstOrDefault(i => i.Manikin.Id == message.Device.Id);

            // Messages for devices outside ItemSource stop here, after the AED check.
            if (trainingDevice == null)
                return;

            RaisePropertyChanged(() => CanStartSession);
            RaisePropertyChanged(() => CanChangeSessionSettings);
            RaisePropertyChanged(() => IsArrowAvailable);
            RaisePropertyChanged(() => IsProtocolEnabled);

            // A device that reconnects during preview gets its session restarted with busy shown.
            // In other states it only refreshes its connection state. A device that disappears is
            // handled separately, and other states only cause the notifications above.
            switch (message.Device.State)
            {
            case DeviceState.Connected:
                if (SessionState == SessionState.Preview)
                {
                    IsBusy = true;
                    RestartManikin(trainingDevice).Forget();
                }
                else
                {
                    trainingDevice.UpdateConnectionState();
                }

                break;

            case DeviceState.Disappeared:
                HandleDeviceDisappearing(trainingDevice);
                break;
            }
        }

        /// <summary>
        /// Unsubscribes the item and drops to None if nothing is connected, then updates the item's
        /// connection state. When every item is disconnected or the session has a single item,
        /// learners are sent to the manikin screen. Losing all items also clears busy and cancels
        /// completion work, and a session still Started is reset.
        /// </summary>
        protected virtual void HandleDeviceDisappearing(BaseTrainingSessionItemViewModel itemViewModel)
        {
            if (itemViewModel == null)
                return;

            itemViewModel.UnsubscribeToCharacteristics();

            if (ItemSource.Count == 0 || !IsAnyDevicesConnected)
            {
                SessionState = SessionState.None;
            }

            // True while a session is live or stopping, otherwise null. The item's
            // UpdateConnectionState interprets the nullable value.
            var shouldUpdateConnectionState = SessionState == SessionState.Started || SessionState == SessionState.Preview
                || SessionState == SessionState.Stopping
                    ? true
                    : (bool?)null;

            itemViewModel?.UpdateConnectionState(shouldUpdateConnectionState);

            var allIsDisconnected = ItemSource.All(manikin => !manikin.IsManikinConnected);

            // In a single-manikin session, that manikin's loss triggers navigation just as losing
            // every item does.
            if (allIsDisconnected || ItemSource.Count == 1)
            {
                if (!IsUserAuthorized)
                {
                    NavigateToManikinsCommand.ExecuteAsync().Forget();
                }

                if (allIsDisconnected)
                {
                    IsBusy = false;
                    CompletingSessionTokenSource.Cancel();
                }

                // Reached only while the state is still Started, that is, when the
                // connected-device check above did not move it to None.
                if (SessionState == SessionState.Started)
                {
                    SetDefaultData();
                }
            }

            RaisePropertyChanged(() => IsAnyDevicesConnected);
        }

        /// <summary>
        /// Builds the protocol list first, then adds every SessionTimeType value to the time
        /// spinner, each labelled by ToResources.
        /// </summary>
        void InitializeSettingDataCollections()
        {
            InitializeProtocols();

            var timeTypes = from i in EnumHelper.GetValues<SessionTimeType>()
                            select new SpinnerModel(i.ToResources(), i);

            TimeTypeItemSource.AddRange(timeTypes);
        }

        /// <summary>
        /// If HPCPR is preselected and the user is not on the free plan, only HPCPR is offered.
        /// Otherwise Compressions and CPR are always offered, and Ventilations is added for users
        /// not on the free plan but disabled when any item is a Little device. Enum values not
        /// named in the switch are not offered.
        /// </summary>
        void InitializeProtocols()
        {
            if (SelectedProtocolType == ResuscitationProtocolType.HPCPR && SettingService.IsFreeUser == false)
            {
                ProtocolsItemSource.Add(new
            SpinnerModel(ResuscitationProtocolType.HPCPR.ToResources(), ResuscitationProtocolType.HPCPR));

                return;
            }

            var isLittleFamilyDeploye = ItemSource.Any(i => i.Manikin.DeviceFirmwareType == DeviceFirmwareType.Little);

            var protocolTypes = EnumHelper.GetValues<ResuscitationProtocolType>();
            var availableProtocols = new List<SpinnerModel>();

            foreach (var type in protocolTypes)
            {
                switch (type)
                {
                case ResuscitationProtocolType.Compressions:
                case ResuscitationProtocolType.CPR:
                    availableProtocols.Add(new SpinnerModel(type.ToResources(), type));
                    break;
                case ResuscitationProtocolType.Ventilations:
                    if (SettingService.IsFreeUser == false)
                    {
                        var spinnerModel = new SpinnerModel(type.ToResources(), type);
                        spinnerModel.IsEnable = !isLittleFamilyDeploye;
                        availableProtocols.Add(spinnerModel);
                    }

                    break;
                }
            }

            // Entries are appended to the existing collection, which is not cleared first.
            ProtocolsItemSource.AddRange(availableProtocols);
        }

        /// <summary>
        /// Derives CprType from the first connected manikin's family, using the Little mapping only
        /// when every connected manikin is a Little device. It then builds the spinner lists,
        /// selects entries matching the current choices and applies the sound setting. It returns
        /// the sound-change task.
        /// </summary>
        Task InitalizeSettingsData()
        {
            var manikin = ManikinsService.GetConnectedManikins(RuntimeValues.ConnectioneType).FirstOrDefault();

            if (manikin != null)
            {
                var isLittleFamilyDeploye = ManikinsService.GetConnectedManikins(RuntimeValues.ConnectioneType).All(d => d.DeviceFirmwareType == DeviceFirmwareType.Little);

                CprType = isLittleFamilyDeploye ? manikin.FamilyType.CprTypeFromSettingsByLittleDeviceType(SettingService) : manikin.FamilyType.CprTypeFromSettingsByDeviceType(SettingService);
            }

            InitializeSettingDataCollections();

            // When no entry matches, null is assigned. The field starts as null, so the setter's
            // equality check returns early and SelectedProtocolType keeps its value.
            ProtocolTypeSpinnerModel = ProtocolsItemSource.FirstOrDefault(i => (ResuscitationProtocolType)i.EnumValue == SelectedProtocolType);
            TimeTypeSpinnerModel = TimeTypeItemSource.FirstOrDefault(i => (SessionTimeType)i.EnumValue == SelectedTimeType);

            // Learners always get sound. Other users get the last stored choice.
            IsSoundTurnedOn = !IsUserAuthorized || RuntimeValues.IsSoundTurnedOn;

            return ManikinsService.ChangeSoundAsync(RuntimeValues.ConnectioneType, IsSoundTurnedOn);
        }

        /// <summary>
        /// Restarts one reconnected manikin during preview. It aborts the device session, restarts
        /// the item on the main thread, then starts a device session whose flag is true only for
        /// the Compressions protocol. After that it tracks the start and updates the connection
        /// state.
        /// </summary>
        async Task RestartManikin(BaseTrainingSessionItemViewModel item)
        {
            try
            {
                await SessionsService.AbortSessionAsync(item.Manikin, true);
                await InvokeOnMainThreadAsync(async () => await item.StartSessionAsync(null), true);

                await SessionsService.StartSessionAsync(item.Manikin, true, selectedProtocolType == ResuscitationProtocolType.Compressions);

                TrackStart(item.Manikin).Forget();

                item.UpdateConnectionState(false);

                // Re-applies the selection to the restarted item when the timeline is showing it.
                if (IsTimelineActive && SelectedRealTimeResultItem == item)
                {
                    SelectedRealTimeResultItem = item;
                }
            }
            catch (Exception e)
            {
                AnalyticsService.TrackError(e);
            }
            finally
            {
                // Pairs with the IsBusy = true set before the call in OnUpdateDeviceStatusMessage.
                // It runs on the main thread whether or not the restart failed.
                InvokeOnMainThread(() => IsBusy = false);
            }
        }

        /// <summary>
        /// Only learners are closed back to the learner devices screen.
        /// </summary>
        async Task NavigateToSearchingForLearnerAsync()
        {
            if (!IsUserAuthorized)
            {
                await NavigationService.CloseToView<LearnerDevicesViewModel>();
            }
        }

        /// <summary>
        /// During a running session it only shows a warning that setup cannot start. Otherwise it
        /// opens the AED setup dialog.
        /// </summary>
        Task OnSetUpAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Set up", EventType.Click);

            if (SessionState == SessionState.Started)
            {
                // The localized mask's placeholder is filled with the trainer label.
                var message = string.Format(Resources.Dialog_Ignore_Setup_Aed_Mask, "AED Trainer");

                return DialogService.ShowInfoAsync(Resources.Warning, message, Resources.Okay, AlertType.Confirm);
            }

            return DialogService.ShowStartSetupAedAsync(false);
        }

        Task OnLearnMoreAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Learn More", EventType.Click);

            // Opens the information page in the browser the platform prefers.
            return Browser.OpenAsync("https://vendor.example/aedtrainer/", BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Simulates an AED event by passing a fixed code to the first item. It does nothing when
        /// there are no items.
        /// </summary>
        Task OnFakeShockAsync()
        {
            ItemSource.FirstOrDefault()?.OnAedEventDelivered(255);

            return Task.CompletedTask;
        }

    }
}
