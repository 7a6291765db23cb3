/*
 * Lets the user pick scanned AED devices from a list and send settings to them: volume, scenario,
 * language, pads override, stop scenario, child mode, fully automated mode and metronome.
 * RefreshDeviceCollection keeps BleManikinsItemSource in step with the devices the manikins
 * service reports, adding and removing AedControlItemViewModel items. Each item's selection change
 * comes back through OnAedIsSelectedChanged. That handler re-raises the selection-derived
 * properties, which are computed from the collection on every read. Each device command either
 * sends one broadcast or calls the service once for each selected item, depending on IsAllSelected
 * and IsAnyNotConfigured.
 */
using System;
using MvvmCross;
using Zalrevel.Ble;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using System.Collections.Generic;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Comparers;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Manikins.Aed;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.AedControl.Items;
using Zalrevel.Events.Models.Enums;


namespace SkillReporter.Core.Presentation.ViewModels.AedControl
{
    public class AedControlViewModel : BaseDeviceViewModel, IMvxViewModel<AedControlParameter>, IMvxNestableViewModel
    {
        #region Fields

        /// <summary>
        /// Starting value of the volume slider; it is never sent to a device until the user changes
        /// Volume.
        /// </summary>
        const int DefaultVolume = 75;
        readonly IAedBroadcasteService aedBroadcasteService;

        /// <summary>
        /// These stay null until the user first changes the matching setting, so the view can show
        /// an undecided state.
        /// </summary>
        bool? isChildModeEnable;
        bool? isFullyAutomated;
        bool? isMetronomeEnable;

        AedLanguagesType languages;
        AedScenarioType scenario;
        private CPRCycleDuration cycleDuration;

        /// <summary>
        /// Holds the source for the volume change that is still waiting, so a newer change can
        /// cancel it; it is null when nothing is pending.
        /// </summary>
        private CancellationTokenSource volumeCancellationSource;
        /// <summary>
        /// Makes sure the "AED Control Total" analytics event is sent only once, on the first
        /// device refresh.
        /// </summary>
        private bool isInitialAnalyticIsSent = false;

        /// <summary>
        /// Taken from the navigation parameter in Prepare; when set, going back closes to the root
        /// page instead of going back one page.
        /// </summary>
        private bool backToRoot = false;

        bool isOnlyAed;
        #endregion

        #region Events

        public event EventHandler SetNestedViewModel;

        #endregion

        #region Properties

        public override string AnalyticsTitle => "Aed Control";

        uint volume = DefaultVolume;
        /// <summary>
        /// Each real change to the volume starts a debounced SetVolume, so dragging the slider does
        /// not send a command for every step.
        /// </summary>
        public uint Volume
        {
            get => volume;
            set
            {
                // Returns early so that setting the same value again starts no new send.
                if (volume == value) return;
                if (SetProperty(ref volume, value))
                {
                    SetVolume().Forget();
                }
            }
        }
        public bool? IsChildModeEnable
        {
            get => isChildModeEnable;
            set
            {
                if (isChildModeEnable == value) return;
                SetProperty(ref isChildModeEnable, value);
            }
        }
        public bool? IsFullyAutomated
        {
            get => isFullyAutomated;
            set
            {
                if (isFullyAutomated == value) return;
                SetProperty(ref isFullyAutomated, value);
            }
        }
        public bool? IsMetronomeEnable
        {
            get => isMetronomeEnable;
            set
            {
                if (isMetronomeEnable == value) return;
                SetProperty(ref isMetronomeEnable, value);
            }
        }

        public AedLanguagesType Languages
        {
            get => languages;
            set
            {
                if (languages == value) return;
                SetProperty(ref languages, value);
            }
        }
        public AedScenarioType Scenario
        {
            get => scenario;
            set
            {
                if (scenario == value) return;
                SetProperty(ref scenario, value);
            }
        }
        public CPRCycleDuration CPRCycleDuration
        {
            get => cycleDuration;
            set
            {
                if (cycleDuration == value) return;
                SetProperty(ref cycleDuration, value);
            }
        }

        /// <summary>
        /// Stops offered to the volume control; the default of 75 is one of them.
        /// </summary>
        public IEnumerable<int> VisibleVolumeItemSource { get; } = new[] { 5, 25, 50, 75, 100 };

        public bool IsAnyAedAvilable => ManikinsService.GetScannedAedDevices().Any();

        /// <summary>
        /// The Count check makes an empty list read as false without casting any items.
        /// </summary>
        public bool IsAnySelected => (BleManikinsItemSource.Count() > 0) && BleManikinsItemSource.Cast<AedControlItemViewModel>().Any(i => i.IsSelected);

        /// <summary>
        /// True when at least one listed device is not configured; that alone forces device
        /// commands onto the per-device path instead of the broadcast.
        /// </summary>
        public bool IsAnyNotConfigured => BleManikinsItemSource.Cast<AedControlItemViewModel>().Any(i => !i.IsAedConfigured);

        /// <summary>
        /// Only configured items count. With A configured and selected and B unconfigured, the
        /// result is true; with no configured items it is false.
        /// </summary>
        public bool IsAllSelected
        {
            get
            {
                var availableAedCollection = BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsAedConfigured);
                return (BleManikinsItemSource.Count() > 0) && (availableAedCollection.Count() > 0) && availableAedCollection.All(i => i.IsSelected);
            }
        }

        /// <summary>
        /// Shows the count of selected items followed by the "selected" resource text, or the
        /// "select all" resource text when none are selected.
        /// </summary>
        public string SelectingText => BleManikinsItemSource.Cast<AedControlItemViewModel>().Any(i => i.IsSelected) ? $"{BleManikinsItemSource.Cast<AedControlItemViewModel>().Count(i => i.IsSelected)} {Resources.AedControlView_Selected}" : Resources.AedControlView_Select_All;

        /// <summary>
        /// Set only from the navigation parameter and passed on to each new item and to the setup
        /// dialog.
        /// </summary>
        public bool IsOnlyAed
        {
            get => isOnlyAed;
            private set
            {
                if (isOnlyAed == value) return;
                isOnlyAed = value;
                RaisePropertyChanged(nameof(IsOnlyAed));
            }
        }

        #endregion

        #region Commands

        public MvxCommand SelectAllDevicesCommand { get; }
        public MvxAsyncCommand NavigateToScenarioCommand { get; }
        public MvxAsyncCommand NavigateToLanguageCommand { get; }
        public MvxAsyncCommand PadsOverrideCommand { get; }
        public MvxAsyncCommand StopScenarioCommand { get; }
        public MvxAsyncCommand<bool> SetChildModeCommand { get; }
        public MvxAsyncCommand<bool> SetFullyAutomatedCommand { get; }
        public MvxAsyncCommand<bool> SetMetronomeCommand { get; }
        public MvxAsyncCommand SetUpCommand { get; }
        public MvxAsyncCommand LearnMoreCommand { get; }

        #endregion


        #region Constructors

        public AedControlViewModel(IManikinsService manikinsService, IDialogService dialogService, IMvxMessenger mvxMessenger, IPhoneActionService phoneActionService, IDatabaseService databaseService, ISessionsService sessionsService, IAedBroadcasteService aedBroadcasteService, IRuntimeValuesService runtimeValuesService) : base(manikinsService, dialogService, mvxMessenger, phoneActionService, runtimeValuesService, databaseService, sessionsService)
        {
            this.aedBroadcasteService = aedBroadcasteService;

            SelectAllDevicesCommand = new MvxCommand(OnSelectAllDevices);
            NavigateToScenarioCommand = new MvxAsyncCommand(OnNavigateToScenarioAsync);
            NavigateToLanguageCommand = new MvxAsyncCommand(OnNavigateToLanguageAsync);
            PadsOverrideCommand = new MvxAsyncCommand(OnPadsOverrideCommandAsync);
            StopScenarioCommand = new MvxAsyncCommand(OnStopScenarioAsync);
            SetChildModeCommand = new MvxAsyncCommand<bool>(OnSetChildModeAsync);
            SetFullyAutomatedCommand = new MvxAsyncCommand<bool>(OnSetFullyAutomatedAsync);
            SetMetronomeCommand = new MvxAsyncCommand<bool>(OnSetMetronomeAsync);
            SetUpCommand = new MvxAsyncCommand(OnSetUpAsync);
            LearnMoreCommand = new MvxAsyncCommand(OnLearnMoreAsync);
        }

        #endregion

        #region Methods

        /// <summary>
        /// MvvmCross calls this with the navigation parameter before Initialize, so IsOnlyAed is
        /// known before the first device refresh builds items.
        /// </summary>
        public void Prepare(AedControlParameter parameter)
        {
            IsOnlyAed = parameter.IsOnlyAed;
            backToRoot = parameter.BackToRoot;
        }

        public virtual IMvxNestableViewModel SetContent(Type viewModelType, string containerName, bool suppressAppearing = false)
        {
            // Builds the nested view model through the IoC container; a type that is not
            // IMvxNestableViewModel yields null and no event is raised.
            var viewModel = Mvx.IoCProvider.IoCConstruct(viewModelType) as IMvxNestableViewModel;
            if (viewModel == null) return null;
            // Runs the view-model lifecycle by hand: Start, then Prepare, then Initialize.
            // Initialize is not awaited, so the view may receive the model before it has finished.
            viewModel.Start();
            viewModel.Prepare();
            viewModel.Initialize().Forget();
            // The view handles this event and places the new view model into the named container.
            SetNestedViewModel?.Invoke(this, new NestedViewModelEventArgs { ContainerName = containerName, ViewModel = viewModel, SuppressAppearing = suppressAppearing });
            return viewModel;
        }

        #endregion

        #region Overrides

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Lets each item update its own display, because device state may have changed while
            // this page was hidden.
            BleManikinsItemSource.Cast<AedControlItemViewModel>().ForEach(i => i.RefreshUI());
            var firstItem = BleManikinsItemSource.Cast<AedControlItemViewModel>().FirstOrDefault();
            // When exactly one configured device is listed, it is selected for the user. A lone
            // unconfigured device stays unselected.
            if (BleManikinsItemSource.Count() == 1 && firstItem?.IsAedConfigured == true)
            {
                firstItem.IsSelected = true;
            }
        }

        protected override async Task RefreshDeviceCollection()
        {
            try
            {
                ManikinsService.UpdateNewDevicesAsync(SelectedConnectionDeviceType);
                var devices = ManikinsService.GetScannedAedDevices();
                // Deferred query over the live collection, so it is evaluated again wherever it is
                // used later in this method.
                var currentDevices = BleManikinsItemSource.Where(m => m is AedControlItemViewModel).Select(m => (m as AedControlItemViewModel)?.Aed);
                var newDevices = devices.Except(currentDevices);
                if (newDevices.Count() > 0)
                {
                    // New devices are taken disconnected first, then by signal strength. AddSorted
                    // with AedComparer then chooses where each lands in the list.
                    foreach (var device in newDevices.OrderBy(d => d.State == DeviceState.Connected).ThenBy(d => d.BleDevice.SignalStrengthDbm).Select(d => new AedControlItemViewModel(aedBroadcasteService, DialogService, RuntimeValuesService, SettingService, d, IsOnlyAed)))
                    {
                        // Every added item is subscribed here and unsubscribed in the removal loop
                        // below, so removed items stop raising selection updates.
                        device.IsSelectedChanged += OnAedIsSelectedChanged;
                        // Selects a new device for the user only when the list was empty, this
                        // scan found exactly one new device, and that device is configured.
                        if (!BleManikinsItemSource.Any() && newDevices.Count() == 1 && device.IsAedConfigured)
                        {
                            device.IsSelected = true;
                        }
                        BleManikinsItemSource.AddSorted(device, new AedComparer());
                    }
                }
                if (!isInitialAnalyticIsSent)
                {
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Total, "AED Control Total", EventType.Other, BleManikinsItemSource.Count.ToString());
                    isInitialAnalyticIsSent = true;
                }
                // These properties are computed from the collection and have no backing field, so
                // the view only sees new values when they are raised by hand.
                await RaisePropertyChanged(nameof(IsAnyAedAvilable));
                await RaisePropertyChanged(nameof(IsAnySelected));
                await RaisePropertyChanged(nameof(IsAllSelected));
                await RaisePropertyChanged(nameof(SelectingText));
                // Devices listed here but no longer reported by the service; they are matched to
                // list items by BLE device Id.
                var removeDevices = currentDevices.Except(devices, new ManikinComparer()).Select(i => i.BleDevice);
                if (removeDevices.Count() > 0)
                {
                    // ToList takes a snapshot of the items first, because the loop removes items
                    // from the same collection it filters.
                    foreach (var device in BleManikinsItemSource.Where(m => removeDevices.Any(d => d?.Id == (m as AedControlItemViewModel)?.Aed?.Id)).ToList())
                    {
                        if (device is AedControlItemViewModel aedControlItemViewModel)
                        {
                            aedControlItemViewModel.IsSelectedChanged -= OnAedIsSelectedChanged;
                        }
                        BleManikinsItemSource.Remove(device);
                    }
                    await RaisePropertyChanged(nameof(IsAnyAedAvilable));
                    await RaisePropertyChanged(nameof(IsAllSelected));
                    await RaisePropertyChanged(nameof(IsAnySelected));
                    await RaisePropertyChanged(nameof(SelectingText));
                }
            }
            catch (Exception e)
            {
                // Any failure during refresh is reported and swallowed, so the list keeps its last
                // state until the next refresh.
                CrashAnalyticsService.Instance.TrackError(e);
            }
        }

        protected override void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            base.OnUpdateDeviceStatusMessage(message);
            // Once the last AED has disappeared, selection text and flags are refreshed so the
            // view no longer shows a stale selection.
            if (message.Device.State == DeviceState.Disappeared && !IsAnyAedAvilable)
            {
                RaisePropertyChanged(nameof(SelectingText));
                RaisePropertyChanged(nameof(IsAllSelected));
                RaisePropertyChanged(nameof(IsAnySelected));
            }
        }

        protected override Task OnGoBackAsync()
        {
            if (this.backToRoot)
            {
                // Used when this page was opened with BackToRoot set in the navigation parameter.
                return NavigationService.CloseToRoot();
            }
            return base.OnGoBackAsync();
        }

        #endregion

        #region Methods: implementation

        private void OnSelectAllDevices()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Select All", EventType.Other);

            // Does nothing when no scanned device is configured; with no scanned devices at all,
            // All also returns true and the method returns.
            if (ManikinsService.GetScannedAedDevices().All(i => !i.IsConfigured))
            {
                return;
            }
            // Toggles the selection: if every configured item is selected, all are cleared;
            // otherwise all configured items are selected. Unconfigured items are never touched.
            var newState = !IsAllSelected;
            BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsAedConfigured).ForEach(i => i.IsSelected = newState);
            RaisePropertyChanged(nameof(SelectingText));
            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(IsAnySelected));
        }

        async Task SetVolume()
        {
            // Cancels the previous pending send. For example, moving from 50 to 75 within one
            // second means only 75 is sent, about two seconds after the last change.
            volumeCancellationSource?.Cancel();
            var cancellationSource = new CancellationTokenSource();
            volumeCancellationSource = cancellationSource;
            try
            {
                // A cancelled wait throws OperationCanceledException, which the empty catch below
                // ignores, so no command is sent for that value.
                await Task.Delay(2000, cancellationSource.Token);
                IsBusy = true;
                // Broadcast only when every configured item is selected and no unconfigured items
                // exist; otherwise each selected device is sent the volume in parallel.
                if (IsAllSelected && !IsAnyNotConfigured)
                {
                    await aedBroadcasteService.SetAudioVolumeAsync(Volume);
                }
                else
                {
                    await Task.WhenAll(BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected).Select(i => aedBroadcasteService.SetAudioVolumeAsync(i.Aed, Volume)));
                }
                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, $"AED Set Volume {Volume}", EventType.Other, BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected).Count().ToString());
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                IsBusy = false;
                cancellationSource.Dispose();
                // Clears the field only if no newer call has replaced it, so a newer pending send
                // can still be cancelled.
                if (volumeCancellationSource == cancellationSource)
                {
                    volumeCancellationSource = null;
                }
            }
        }

        async Task OnNavigateToScenarioAsync()
        {
            var selectedDevices = BleManikinsItemSource.Where(i => (i as AedControlItemViewModel).IsSelected).Select(i => (i as AedControlItemViewModel).Aed);
            // The dialog gets the selected devices and whether all are selected; a null result
            // means the user made no choice.
            var result = await DialogService.ShowScenarioConfigAsync(selectedDevices, IsAllSelected);
            if (result == null)
            {
                return;
            }

            try
            {
                IsBusy = true;
                Scenario = result.Scenario;
                // Item view models are updated before the devices are written, so the list shows
                // the new scenario during the send.
                BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected).ForEach(i => i.Scenario = Scenario);
                if (IsAllSelected && !IsAnyNotConfigured)
                {
                    await aedBroadcasteService.SetScenarioAsync(Scenario);
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, $"AED Set Scenario {Scenario}", EventType.Other, BleManikinsItemSource.Count.ToString());
                }
                else
                {
                    var items = BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected);
                    await Task.WhenAll(items.Select(i => aedBroadcasteService.SetScenarioAsync(i.Aed, Scenario)));
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, $"AED Set Scenario {Scenario}", EventType.Other, items.Count().ToString());
                }
                // The cycle duration is optional in the dialog result and is only stored locally;
                // it is not part of the scenario command.
                if (result.Duration != null)
                {
                    this.CPRCycleDuration = result.Duration.Value;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnNavigateToLanguageAsync()
        {
            var selectedDevices = BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected).Select(i => i.Aed);
            // Unlike the other settings, this method sends no device command itself; it only
            // records the returned language on the selected items and in analytics.
            var result = await NavigationService.NavigateLanguageConfigAsync(selectedDevices);
            if (result == null) return;
            Languages = result.Value;
            BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected).ForEach(i => i.Language = Languages);
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, $"AED Set Language {Languages}", EventType.Other, BleManikinsItemSource.Count.ToString());
        }

        Task OnPadsOverrideCommandAsync()
        {
            try
            {
                IsBusy = true;
                // Same path choice as SetVolume: with three configured devices all selected the
                // broadcast is used. Adding one unconfigured device, or leaving one unselected,
                // switches to per-device calls for the selected ones.
                if (IsAllSelected && !IsAnyNotConfigured)
                {
                    return aedBroadcasteService.SetPadsAsync(PadsType.OverridenAsPadsOn);
                }
                else
                {
                    var items = BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected);
                    // Select is lazy, so the per-device calls are only started when Task.WhenAll
                    // enumerates the tasks on the return line below.
                    var tasks = items.Select(i => aedBroadcasteService.SetPadsAsync(i.Aed, PadsType.OverridenAsPadsOn));
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "AED Set Pads Override", EventType.Other, items.Count().ToString());
                    return Task.WhenAll(tasks);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
        Task OnStopScenarioAsync()
        {
            try
            {
                IsBusy = true;
                // Ends the running scenario, using the same broadcast or per-device choice as the
                // other commands.
                if (IsAllSelected && !IsAnyNotConfigured)
                {
                    return aedBroadcasteService.SetControlScenarioAsync(ControlScenarioType.End);
                }
                else
                {
                    var items = BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected);
                    var tasks = items.Select(i => aedBroadcasteService.SetControlScenarioAsync(i.Aed, ControlScenarioType.End));
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "AED Stop Scenario", EventType.Other, items.Count().ToString());
                    return Task.WhenAll(tasks);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        Task OnSetFullyAutomatedAsync(bool isFullyAutomated)
        {
            try
            {
                IsBusy = true;
                // The property is assigned first, so the Value reads below cannot hit a null.
                IsFullyAutomated = isFullyAutomated;
                // Selected items take the new mode before the send, so their displayed state
                // follows the user's choice.
                BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected).ForEach(i => i.IsFullyAutomated = IsFullyAutomated.Value);
                if (IsAllSelected && !IsAnyNotConfigured)
                {
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "AED Set Fully Automated Mode", EventType.Other, BleManikinsItemSource.Count.ToString());
                    return aedBroadcasteService.SetOperationalModeAsync(IsFullyAutomated.Value);
                }
                else
                {
                    var items = BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected);
                    var tasks = items.Select(i => aedBroadcasteService.SetOperationalModeAsync(i.Aed, IsFullyAutomated.Value));
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "AED Set Fully Automated Mode", EventType.Other, items.Count().ToString());
                    return Task.WhenAll(tasks);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        Task OnSetChildModeAsync(bool isChildModeEnable)
        {
            try
            {
                IsBusy = true;
                // Stored on the page and copied to each selected item before the command is sent.
                IsChildModeEnable = isChildModeEnable;
                BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected).ForEach(i => i.IsChildModeEnable = IsChildModeEnable.Value);

                if (IsAllSelected && !IsAnyNotConfigured)
                {
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "AED Set Child Mode", EventType.Other, BleManikinsItemSource.Count.ToString());
                    return aedBroadcasteService.SetChildModeAsync(IsChildModeEnable.Value);
                }
                else
                {
                    var items = BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected);
                    var tasks = items.Select(i => aedBroadcasteService.SetChildModeAsync(i.Aed, IsChildModeEnable.Value));
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "AED Set Child Mode", EventType.Other, items.Count().ToString());
                    return Task.WhenAll(tasks);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        Task OnSetMetronomeAsync(bool isMetronomeEnable)
        {
            try
            {
                IsBusy = true;
                // The analytics label depends on the new value, so enabling and disabling are
                // recorded as separate events.
                IsMetronomeEnable = isMetronomeEnable;
                BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected).ForEach(i => i.IsMetronomeEnable = IsMetronomeEnable.Value);
                if (IsAllSelected && !IsAnyNotConfigured)
                {
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, IsMetronomeEnable.Value ? "AED Set Metronome Enabled" : "AED Set Metronome Disabled", EventType.Other, BleManikinsItemSource.Count.ToString());
                    return aedBroadcasteService.SetMetronomeAsync(IsMetronomeEnable.Value);
                }
                else
                {
                    var items = BleManikinsItemSource.Cast<AedControlItemViewModel>().Where(i => i.IsSelected);
                    var tasks = items.Select(i => aedBroadcasteService.SetMetronomeAsync(i.Aed, IsMetronomeEnable.Value));
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, IsMetronomeEnable.Value ? "AED Set Metronome Enabled" : "AED Set Metronome Disabled", EventType.Other, items.Count().ToString());
                    return Task.WhenAll(tasks);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        Task OnSetUpAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Set up", EventType.Other);

            // While a session is running, setup is not started and an informational warning is
            // shown instead.
            if (RuntimeValuesService.IsSessionStarted)
            {
                var text = string.Format(Resources.Dialog_Ignore_Setup_Aed_Mask, "AED Trainer");
                return DialogService.ShowInfoAsync(Resources.Warning, text, Resources.Okay, AlertType.Confirm);
            }

            // IsOnlyAed is passed on, the same flag that was given to each item view model.
            return DialogService.ShowStartSetupAedAsync(IsOnlyAed);
        }

        Task OnLearnMoreAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Learn More", EventType.Other);
            // Opens the help page in the system-preferred browser mode.
            return Browser.OpenAsync("https://vendor.example/aedtrainer/", BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Handler attached to every item's IsSelectedChanged in RefreshDeviceCollection; the
        /// selection text and flags depend on all items, so all three are raised on any change.
        /// </summary>
        void OnAedIsSelectedChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(SelectingText));
            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(IsAnySelected));
        }
        #endregion
    }
}
