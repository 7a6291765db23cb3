/*
 * Drives an infant-manikin choking training screen. On initialize it gathers the BLE-connected
 * manikins that pass IsChokingInfantManikin into ItemSource and starts a foreign-object session on
 * them at once. Stop, per-manikin cry and messenger updates act on that same list. Start and stop
 * first abort any running session, then call the sessions service, then log analytics for each
 * listed manikin. CanStartSession and CanBackCommand are derived from the list and the
 * IsSessionStarted flag, so each change to either is followed by a property-change notification.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using Zalrevel.Events.Models.Enums;
using Xamarin.Forms.Internals;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Presentation.ViewModels.Training.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Training
{
    public class ChokingBabyViewModel : BaseViewModel
    {
        /// <summary>
        /// Each item wraps one manikin and shares this view model's CryCommand. CanStartSession is
        /// computed from this list and does not notify on its own, so every add or remove here is
        /// followed by a RaisePropertyChanged for it.
        /// </summary>
        public MvxObservableCollection<BabyTrainingItemViewModel> ItemSource { get; } = new MvxObservableCollection<BabyTrainingItemViewModel>();

        private string title = Resources.ChokingBabyView_Title;
        public override string Title
        {
            get => title;
            set
            {
                // Ordinal comparison, so only an exact text change raises PropertyChanged.
                if (string.Equals(title, value, StringComparison.Ordinal)) return;

                title = value;
                RaisePropertyChanged();
            }
        }
        public override string AnalyticsTitle => "Choking Baby View";

        /// <summary>
        /// Back navigation is blocked while a session runs. The IsSessionStarted setter re-raises
        /// this property because nothing else signals the change.
        /// </summary>
        public override bool CanBackCommand => !IsSessionStarted;

        public bool CanStartSession => ItemSource.Count > 0;

        public virtual bool IsSessionStarted
        {
            get => isSessionStarted;
            set
            {
                if (isSessionStarted == value) return;

                _ = SetProperty(ref isSessionStarted, value);
                // CanBackCommand is derived from the flag, so bindings on it are refreshed here.
                RaisePropertyChanged(() => CanBackCommand);
            }
        }
        public virtual TimeSpan TickTime
        {
            get => tickTime;
            set
            {
                if (TimeSpan.Equals(tickTime, value)) return;

                _ = SetProperty(ref tickTime, value);
            }
        }

        public MvxAsyncCommand StartSessionCommand { get; }
        public MvxAsyncCommand StopSessionCommand { get; }
        public MvxAsyncCommand<ManikinDevice> CryCommand { get; }

        private readonly IManikinsService manikinsService;
        private readonly IDialogService dialogService;
        private readonly ISessionsService sessionsService;

        private bool isSessionStarted = false;
        private TimeSpan tickTime = new TimeSpan(0, 0, 0, 0);

        private MvxSubscriptionToken updateDeviceStatusMessageToken;
        private MvxSubscriptionToken deviceDisappearMessageToken;

        public ChokingBabyViewModel(IManikinsService manikinsService,
                                    IDialogService dialogService,
                                    ISessionsService sessionsService)
        {
            // Requirements: services
            this.dialogService = dialogService;
            this.manikinsService = manikinsService;
            this.sessionsService = sessionsService;

            //Commands
            StartSessionCommand = new MvxAsyncCommand(OnStartSessionAsync);
            StopSessionCommand = new MvxAsyncCommand(OnStopSessionAsync);
            CryCommand = new MvxAsyncCommand<ManikinDevice>(OnCryAsync);
        }

        /// <summary>
        /// The list is filled before the start command is queued, so the session starts on the
        /// initial manikins. Forget means Initialize does not wait for the start, and an empty list
        /// still reaches the services as empty sequences.
        /// </summary>
        public override Task Initialize()
        {
            // Initialize manikins
            InitializeManikins();

            //start session
            StartSessionCommand.ExecuteAsync(null).Forget();

            return base.Initialize();
        }

        protected override void Subscribe()
        {
            // Subscribe to device changes
            updateDeviceStatusMessageToken = Messenger.Subscribe<UpdateDeviceStatusMessage>(OnUpdateDeviceStatusMessage);
            deviceDisappearMessageToken = Messenger.Subscribe<DeviceDisappearedMessage>(OnDeviceDisappearedMessage);

            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            // The null checks and resets let Unsubscribe run before Subscribe or twice without
            // calling Messenger with a missing token.
            if (updateDeviceStatusMessageToken != null)
            {
                Messenger.Unsubscribe<UpdateDeviceStatusMessage>(updateDeviceStatusMessageToken);
                updateDeviceStatusMessageToken.Dispose();
                updateDeviceStatusMessageToken = null;
            }
            if (deviceDisappearMessageToken != null)
            {
                Messenger.Unsubscribe<DeviceDisappearedMessage>(deviceDisappearMessageToken);
                deviceDisappearMessageToken.Dispose();
                deviceDisappearMessageToken = null;
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// A manikin qualifies only if it has Little firmware, belongs to the Baby family and is
        /// not in DFU mode. The same test is applied at initialize and on later connections.
        /// </summary>
        private static bool IsChokingInfantManikin(ManikinDevice manikin) =>
            manikin.DeviceFirmwareType == DeviceFirmwareType.Little
            && manikin.FamilyType == ManikinFamilyType.Baby
            && !manikin.IsInDFUMode;

        private void InitializeManikins()
        {
            // Select is lazy, so AddRange builds the item view models as it enumerates the
            // filtered manikins.
            var items = manikinsService.GetConnectedManikins(ConnectionDeviceType.Ble).Where(IsChokingInfantManikin)
                                                              .Select(manikin => new BabyTrainingItemViewModel(manikin, CryCommand, SettingService, dialogService));

            ItemSource.AddRange(items);

            RaisePropertyChanged(() => CanStartSession);
        }

        private async Task OnStartSessionAsync()
        {
            try
            {
                IsBusy = true;

                // Steps run in sequence: any running session is aborted, foreign-object training
                // is enabled, and only then is the session started. Each step receives a fresh
                // enumeration of the current ItemSource.
                await sessionsService.AbortSessionAsync(ItemSource.Select(i => i.Manikin));
                await sessionsService.SetForeignObjectTrainingAsync(ItemSource.Select(i => i.Manikin), true);
                await sessionsService.StartSessionAsync(ItemSource.Select(i => i.Manikin));

                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Start Choking Baby Session Button", EventType.Scenario, ItemSource.Count.ToString());

                TrackSessionStart();
            }
            finally
            {
                // Runs whether or not a service call throws, so IsBusy is cleared and
                // IsSessionStarted becomes true either way.
                IsBusy = false;
                IsSessionStarted = true;
            }
        }

        private async Task OnStopSessionAsync()
        {
            try
            {
                IsBusy = true;

                await sessionsService.AbortSessionAsync(ItemSource.Select(i => i.Manikin));
                // Abort precedes the stop, and both target every manikin currently listed.
                await sessionsService.StopSessionAsync(ItemSource.Select(i => i.Manikin), true);

                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Stop Choking Baby Session Button", EventType.Scenario, ItemSource.Count.ToString());

                TrackSessionEnd();
            }
            finally
            {
                IsBusy = false;
                // Whatever the outcome of the calls above, the flag returns to false and back
                // navigation is enabled again.
                IsSessionStarted = false;
            }
        }

        private void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            // Messages about devices not on this screen are ignored unless they report a connection.
            var item = ItemSource.FirstOrDefault(i => i.Manikin.Id == message.Device.Id);
            // Messages for devices not on this screen are dropped unless they report a connection.
            // A device already in the list passes for any state.
            if (item == null && message.Device.State != DeviceState.Connected)
            {
                return;
            }

            // Raised before the switch because it runs for any accepted message, including a
            // listed device whose state changes in the switch below.
            RaisePropertyChanged(() => CanStartSession);

            switch (message.Device.State)
            {
                // A listed device that reports Available is removed as if it had disappeared. A
                // null item cannot reach this branch, because a null item with a state other than
                // Connected returned above.
                case DeviceState.Available:
                    HandleDeviceDisappearing(item);
                    break;

                case DeviceState.Connected:
                    // A newly connected manikin joins on the same terms as in InitializeManikins.
                    if (item == null && message.Device is ManikinDevice manikin && IsChokingInfantManikin(manikin))
                    {
                        // A connected device that is already listed, or that fails the filter, is
                        // left unchanged.
                        item = new BabyTrainingItemViewModel(manikin, CryCommand, SettingService, dialogService);
                        ItemSource.Add(item);
                        RaisePropertyChanged(() => CanStartSession);
                    }
                    break;
            }
        }

        private void OnDeviceDisappearedMessage(DeviceDisappearedMessage message)
        {
            var item = ItemSource.FirstOrDefault(i => i.Manikin.Id == message.Device.Id);
            // Unknown devices are ignored, so only listed manikins are removed.
            if (item == null)
            {
                return;
            }

            HandleDeviceDisappearing(item);
        }

        private async Task OnCryAsync(ManikinDevice manikin)
        {
            // Cry does nothing when no session is running. Otherwise only this manikin's session
            // is stopped and restarted, and the other manikins are left as they are.
            if (IsSessionStarted)
            {
                await sessionsService.StopSessionAsync(manikin, true);
                await sessionsService.StartSessionAsync(manikin, true, false);

                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Cry Button", EventType.Scenario, null);
            }
        }

        private void HandleDeviceDisappearing(BabyTrainingItemViewModel itemViewModel)
        {
            // Guards against a null item and against an item that was already removed. For
            // example, a DeviceDisappearedMessage followed by an Available status for the same
            // device removes the item only once.
            if (itemViewModel == null || !ItemSource.Contains(itemViewModel))
            {
                return;
            }

            _ = ItemSource.Remove(itemViewModel);
            RaisePropertyChanged(() => CanStartSession);

            // When the last manikin leaves, only the flag is cleared, which re-enables back
            // navigation. No stop call is sent to the sessions service.
            if (ItemSource.Count == 0)
            {
                IsSessionStarted = false;
            }
        }

        private void TrackSessionStart()
        {
            // Sends one start event per listed manikin. The extra data is matched by device Id,
            // and FirstOrDefault passes null when no entry matches. Each tracking task is fired
            // and forgotten, so failures are not awaited here.
            ItemSource.ForEach(item =>
            {
                AnalyticProvider.TrackStartSession(manikinsService.DevicesExtraData.FirstOrDefault(d => d.Device.Id == item.Manikin.Id),
                                                   sessionTimeType: null, sessionProtocol: ResuscitationProtocolType.Choking,
                                                   chestCompressionTargetType: ChestCompressionTargetType.SingleRescuer).Forget();
            });
        }

        private void TrackSessionEnd()
        {
            ItemSource.ForEach(item =>
            {
                // Sends an end event per listed manikin with the same Id lookup, the Choking
                // protocol and a value of 1, without awaiting the call.
                AnalyticProvider.TrackEndSession(manikinsService.DevicesExtraData.FirstOrDefault(d => d.Device.Id == item.Manikin.Id),
                                                 null, ResuscitationProtocolType.Choking, 1, null, null, null);
            });
        }
    }
}
