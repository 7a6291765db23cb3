/*
 * Lists the connected manikins as numbered race players, lets the user choose a resuscitation
 * protocol and a session length, and runs a preview session on those manikins until the user goes
 * to race training or back. Initialize locks landscape orientation and builds the player items and
 * both choice lists. It then starts the preview session without awaiting it; ViewAppeared starts
 * it again. A preview start subscribes every player item to characteristics, aborts any running
 * session on the devices and starts a new one, and StopPreviewSession undoes this. Tips are shown
 * either by a toggle command or by a RaceTipsMessage from the messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.DeviceOrientation;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Race.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;
using Xamarin.Forms.Internals;

namespace SkillReporter.Core.Presentation.ViewModels.Race
{
    public class PlayersViewModel : BaseViewModel
    {
        private readonly IManikinsService manikinsService;
        private readonly ISessionsService sessionsService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly IPhoneActionService phoneActionService;
        private readonly ICrashAnalyticsService analyticsService;
        private readonly ISettingService settingService;
        private readonly IGuidelinesService guidelinesService;
        private readonly IMvxMessenger mvxMessenger;

        /// <summary>
        /// Kept so UnsubscribeMessages can remove the RaceTipsMessage subscription when navigating
        /// back.
        /// </summary>
        private MvxSubscriptionToken showRaceTipsToken;

        private ResuscitationProtocolType selectedProtocolType;
        private SessionTimeType selectedTimeType;

        private SpinnerModel protocolTypeSpinnerModel;
        private SpinnerModel timeTypeSpinnerModel;

        private bool isTipsAvailable;
        private bool isPreviewSession;

        /// <summary>
        /// Set while the player items are subscribed to characteristics, so
        /// SubscribeToCharacteristics does not subscribe them twice; UnsubscribeToCharacteristics
        /// clears it.
        /// </summary>
        private bool isEventsSubscribe;
        /// <summary>
        /// True while StartPreviewSession is awaiting, so a second start, for example from
        /// ViewAppeared during the one begun in Initialize, returns at once.
        /// </summary>
        private bool isSessionInitializing;

        /// <summary>
        /// Derived from the selected time type through GetTime; it is never set independently of
        /// it.
        /// </summary>
        private TimeSpan tickTime;

        public override string AnalyticsTitle => "Race Players";

        public MvxObservableCollection<RacePlayerItemViewModel> ItemSource { get; } = new MvxObservableCollection<RacePlayerItemViewModel>();
        public MvxObservableCollection<SpinnerModel> TimeTypeItemSource { get; } = new MvxObservableCollection<SpinnerModel>();
        public MvxObservableCollection<SpinnerModel> ProtocolsItemSource { get; } = new MvxObservableCollection<SpinnerModel>();

        public List<RaceTipType> RaceTipItemSource { get; } = new List<RaceTipType>();

        public SpinnerModel ProtocolTypeSpinnerModel
        {
            get => protocolTypeSpinnerModel;
            set
            {
                if (Equals(protocolTypeSpinnerModel, value))
                    return;

                SetProperty(ref protocolTypeSpinnerModel, value);
                // The chosen spinner item carries the enum in EnumValue, so picking an item also
                // sets the protocol used when navigating to the race.
                SelectedProtocolType = (ResuscitationProtocolType)value.EnumValue;
            }
        }

        public SpinnerModel TimeTypeSpinnerModel
        {
            get => timeTypeSpinnerModel;
            set
            {
                if (Equals(timeTypeSpinnerModel, value))
                    return;

                SetProperty(ref timeTypeSpinnerModel, value);
                SelectedTimeType = (SessionTimeType)value.EnumValue;
                // Recomputed here as well because the SelectedTimeType setter returns early,
                // without touching TickTime, when the enum value is unchanged.
                TickTime = selectedTimeType.GetTime();
            }
        }

        public ResuscitationProtocolType SelectedProtocolType
        {
            get => selectedProtocolType;
            set
            {
                if (selectedProtocolType == value)
                    return;

                SetProperty(ref selectedProtocolType, value);
                // Only raises a change notification so bindings re-read the spinner property; the
                // stored spinner item is not replaced when the enum is set directly.
                RaisePropertyChanged(nameof(ProtocolTypeSpinnerModel));
            }
        }

        public SessionTimeType SelectedTimeType
        {
            get => selectedTimeType;
            set
            {
                if (selectedTimeType == value)
                    return;

                SetProperty(ref selectedTimeType, value);
                TickTime = selectedTimeType.GetTime();
                // Copies the choice into the runtime values service, which is also handed to every
                // player item.
                runtimeValuesService.SessionTimeType = SelectedTimeType;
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

        public bool IsTipsAvailable
        {
            get => isTipsAvailable;
            set
            {
                if (isTipsAvailable == value)
                    return;

                SetProperty(ref isTipsAvailable, value);
            }
        }

        public bool IsPreviewSession
        {
            get => isPreviewSession;
            set
            {
                if (isPreviewSession == value)
                    return;

                SetProperty(ref isPreviewSession, value);
            }
        }

        public MvxCommand ToggleTipsCommand { get; }
        public MvxAsyncCommand GotoRaceCommand { get; }

        public PlayersViewModel(IManikinsService manikinsService,
            ISessionsService sessionsService,
            ISettingService settingService,
            IRuntimeValuesService runtimeValuesService,
            IPhoneActionService phoneActionService,
            IGuidelinesService guidelinesService,
            ICrashAnalyticsService analyticsService,
            IMvxMessenger mvxMessenger)
        {
            this.manikinsService = manikinsService;
            this.sessionsService = sessionsService;
            this.runtimeValuesService = runtimeValuesService;
            this.phoneActionService = phoneActionService;
            this.analyticsService = analyticsService;
            this.settingService = settingService;
            this.guidelinesService = guidelinesService;
            this.mvxMessenger = mvxMessenger;

            ToggleTipsCommand = new MvxCommand(OnToggleTips);
            GotoRaceCommand = new MvxAsyncCommand(OnGotoRaceAsync);
        }

        /// <summary>
        /// Player items must exist before the preview starts, because SubscribeToCharacteristics
        /// works over ItemSource. The preview is not awaited, so Initialize returns without waiting
        /// for the devices.
        /// </summary>
        public override Task Initialize()
        {
            phoneActionService.LockLandscapeOrientation();

            InitializeItemSource();
            InitializeProtocols();
            InitializeTimeType();

            StartPreviewSession().Forget();

            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Restarts the preview, for example after returning from race training, which stops
            // it. The guard flags in StartPreviewSession make this a no-op while a preview is
            // running or starting.
            StartPreviewSession().Forget();
        }

        protected override async Task OnGoBackAsync()
        {
            try
            {
                IsBusy = true;

                phoneActionService.UnlockOrientation();
                // The preview is stopped before the messenger subscription is removed. The finally
                // block still resets IsBusy and performs the base back navigation if either step
                // throws.
                await StopPreviewSession();
                UnsubscribeMessages();
            }
            finally
            {
                IsBusy = false;

                await base.OnGoBackAsync();
            }
        }

        protected override void Subscribe()
        {
            showRaceTipsToken = mvxMessenger.Subscribe<RaceTipsMessage>(OnShowRaceTipsMessage);
            base.Subscribe();
        }

        private void InitializeItemSource()
        {
            // Every RaceTipType value is listed, in enum order.
            RaceTipItemSource.AddRange(EnumHelper.GetValues<RaceTipType>());

            // Player numbers start at 1 and follow the sorted order below.
            uint index = 1;
            // Numeric names sort by their value, so "3" comes before "12" rather than after it as
            // in string order; other names sort by the absolute value of their string hash.
            foreach (var device in manikinsService.GetConnectedManikins(runtimeValuesService.ConnectioneType).OrderBy(item => int.TryParse(item.Name, out var rValue) ? rValue : Math.Abs(item.Name.GetHashCode())))
            {
                ItemSource.Add(new RacePlayerItemViewModel(new RacePlayer(device, index++), sessionsService, settingService, guidelinesService, runtimeValuesService, manikinsService));
            }
        }

        private void InitializeProtocols()
        {
            // Used for the CPR item label when no manikin is connected.
            var cprType = CprType.To30_2;

            var firstManikin = manikinsService.GetConnectedManikins(runtimeValuesService.ConnectioneType).FirstOrDefault();
            if (firstManikin != null)
            {
                // When every connected manikin has Little firmware, the Little-specific setting
                // lookup is used; otherwise the general one. Both take the first manikin's family
                // type.
                cprType = manikinsService.GetConnectedManikins(runtimeValuesService.ConnectioneType).All(d => d.DeviceFirmwareType == DeviceFirmwareType.Little)
                    ? firstManikin.FamilyType.CprTypeFromSettingsByLittleDeviceType(settingService)
                    : firstManikin.FamilyType.CprTypeFromSettingsByDeviceType(settingService);
            }

            var protocolTypes = EnumHelper.GetValues<ResuscitationProtocolType>();

            var protocolSpinnerModels = new List<SpinnerModel>();

            foreach (var type in protocolTypes)
            {
                // Only CPR and Compressions get items; any other protocol value is left out of the
                // list.
                switch (type)
                {
                    case ResuscitationProtocolType.CPR:
                        // The CPR label puts the compression-ventilation ratio text before the
                        // protocol name.
                        var itemName = $"{cprType.ToResources()} {type.ToResources()}";
                        protocolSpinnerModels.Add(new SpinnerModel(itemName, type, true, false, SpinnerItemType.None));
                        break;
                    case ResuscitationProtocolType.Compressions:
                        protocolSpinnerModels.Add(new SpinnerModel(type.ToResources(), type, true, false, SpinnerItemType.None));
                        break;
                }
            }

            ProtocolsItemSource.AddRange(protocolSpinnerModels);
            // Compressions is the default; going through the property setter also sets
            // SelectedProtocolType.
            ProtocolTypeSpinnerModel = ProtocolsItemSource.FirstOrDefault(i => (ResuscitationProtocolType)i.EnumValue == ResuscitationProtocolType.Compressions);
        }

        public void InitializeTimeType()
        {
            // Manual is not offered as a choice.
            var sessionTypes = EnumHelper.GetValues<SessionTimeType>().Where(i => i != SessionTimeType.Manual).Select(i => new SpinnerModel(i.ToResources(), i, true, false, SpinnerItemType.None));

            TimeTypeItemSource.AddRange(sessionTypes);
            // Two minutes is the default; the setter also sets SelectedTimeType, TickTime and the
            // runtime service's time type.
            TimeTypeSpinnerModel = TimeTypeItemSource.FirstOrDefault(i => (SessionTimeType)i.EnumValue == SessionTimeType.TwoMinutes);
        }

        private void OnToggleTips()
        {
            IsTipsAvailable = !IsTipsAvailable;
            // Logs the new state as the text "True" or "False".
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Toggle Tips Button", EventType.OnChanged, IsTipsAvailable.ToString());
        }

        private async Task OnGotoRaceAsync()
        {
            try
            {
                IsBusy = true;
                // The preview session is aborted before navigating so the race starts on devices
                // with no session running. The players go over as their RacePlayer models together
                // with the selected protocol.
                await StopPreviewSession();
                await NavigationService.NavigateRaceTrainingAsync(ItemSource.Select(a => a.Player), SelectedProtocolType);

                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.View, "Players Total", EventType.OnChanged, ItemSource.Count.ToString());
                // Tips are hidden once the navigation call has completed.
                IsTipsAvailable = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task StartPreviewSession()
        {
            if (isPreviewSession || isSessionInitializing)
                return;
            try
            {
                IsBusy = true;
                isSessionInitializing = true;

                // Items subscribe to characteristics before any session is started on the devices.
                await SubscribeToCharacteristics();

                var devices = manikinsService.GetConnectedManikins(runtimeValuesService.ConnectioneType);
                // Any session still running on the devices is aborted before the new one is
                // started.
                await sessionsService.AbortSessionAsync(devices);
                await sessionsService.StartSessionAsync(devices);

                IsPreviewSession = true;
            }
            catch (Exception e)
            {
                // On failure the subscriptions are rolled back and the flag stays false, so a
                // later ViewAppeared tries again; the error is logged and not rethrown.
                IsPreviewSession = false;
                UnsubscribeToCharacteristics();
                analyticsService.TrackError(e);
            }
            finally
            {
                IsBusy = false;
                // Cleared in finally so the guard at the top lets later starts through.
                isSessionInitializing = false;
            }
        }

        private async Task StopPreviewSession()
        {
            try
            {
                // Returns with no effect when no preview is running, so both navigation paths can
                // call it unconditionally.
                if (!IsPreviewSession)
                    return;

                // The flag and the subscriptions are cleared before the abort is awaited.
                IsPreviewSession = false;
                UnsubscribeToCharacteristics();

                var devices = manikinsService.GetConnectedManikins(runtimeValuesService.ConnectioneType);
                await sessionsService.AbortSessionAsync(devices);
                // Marks every player item finished once the devices' sessions have been aborted.
                ItemSource.ForEach(player => player.IsFinished = true);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the callers' navigation still goes ahead.
                analyticsService.TrackError(e);
            }
        }

        private Task SubscribeToCharacteristics()
        {
            if (isEventsSubscribe)
                return Task.CompletedTask;

            // The flag is set before the item subscriptions complete, so a repeated call during
            // that await returns at once.
            isEventsSubscribe = true;

            // The returned task completes when every player item has finished subscribing.
            return Task.WhenAll(ItemSource.Select(item => item.SubscribeToCharacteristicsAsync()));
        }

        private void UnsubscribeToCharacteristics()
        {
            isEventsSubscribe = false;

            ItemSource.ForEach(item => item.UnsubscribeToCharacteristics());
        }

        private void OnShowRaceTipsMessage(RaceTipsMessage message)
        {
            // The message content is not read; any RaceTipsMessage only turns tips on.
            IsTipsAvailable = true;
        }

        private void UnsubscribeMessages()
        {
            // The token is nulled after disposal, so a second call does nothing.
            if (showRaceTipsToken != null)
            {
                mvxMessenger.Unsubscribe<RaceTipsMessage>(showRaceTipsToken);
                showRaceTipsToken.Dispose();
                showRaceTipsToken = null;
            }
        }
    }
}
