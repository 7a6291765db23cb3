/*
 * Base view model for screens that list manikins and other devices found over BLE or USB. It keeps
 * one item collection per connection type and, while the searching flag is set, rebuilds the
 * current collection on a five-second timer by diffing the service's scanned devices against the
 * cells already shown. Messenger messages for status, disappearance and renames update cells and
 * the bound availability flags between refreshes. Switching the connection type disconnects the
 * other type's devices, stops its search and starts the new one. Two semaphores serialize
 * collection rebuilds and cell removals, and a static lock guards cell refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SkillReporter.Core.Comparers;
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Devices.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using Xamarin.Essentials;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    public abstract class  BaseDeviceViewModel: BasePermissionsViewModel
    {
        #region Fields

        /// <summary>
        /// Interval of the timer started in InitializeSeraching; each tick calls
        /// RefreshDeviceCollection.
        /// </summary>
        private const int DevicesListRefreshingPeriodInSec = 5;

        /// <summary>
        /// Static, so one lock is shared by every instance of every subclass; it only guards the
        /// cell lookup and refresh in RefreshCellUI.
        /// </summary>
        private static  object refreshingLock = new object();

        /// <summary>
        /// Initial and max count of one make it a mutex, so a timer tick and the refresh from
        /// ViewAppeared cannot diff and edit a collection at the same time.
        /// </summary>
        private readonly SemaphoreSlim manikinsItemSourceSync;

        /// <summary>
        /// Serializes RemoveDevices. RefreshDeviceCollection takes it while still holding
        /// manikinsItemSourceSync, so the order is always sync first, then remove.
        /// </summary>
        private readonly SemaphoreSlim removeManikinsSemaphore;

        /// <summary>
        /// Also the stop signal for the refresh timer: once it is false, the next tick returns
        /// false and the timer ends.
        /// </summary>
        private bool isManinikinsSearching;

        // Messenger
        private MvxSubscriptionToken updateDeviceStatusMessageToken;
        /// <summary>
        /// A null token means not subscribed; Subscribe checks for null before subscribing so
        /// repeated calls never register a handler twice.
        /// </summary>
        private MvxSubscriptionToken deviceDisappearedStatusMessageToken;
        private MvxSubscriptionToken renamedDeviceMessageMessageToken;
        private bool isDFUModeEnabled;
        #endregion

        #region Services

        protected IRuntimeValuesService RuntimeValuesService { get; }
        protected IManikinsService ManikinsService { get; }
        protected IDialogService DialogService { get; }
        protected IDatabaseService DatabaseService { get; }
        protected ISessionsService SessionsService { get; }

        #endregion

        #region Properties
        public virtual bool IsSearchingIndicatorAvailable { get; }

       /// <summary>
       /// Disconnect-all needs both proper Bluetooth access and a connected manikin, even when USB
       /// is the selected type.
       /// </summary>
       public virtual bool IsDisconnectAllAvailable => IsBleProperAccess && IsAnyManikinConnected;

        public MvxObservableCollection<BaseItemViewModel>  BleManikinsItemSource { get; } = new MvxObservableCollection<BaseItemViewModel>();
        public MvxObservableCollection<BaseItemViewModel> UsbManikinsItemSource { get; } = new MvxObservableCollection<BaseItemViewModel>();

        /// <summary>
        /// Backed by RuntimeValuesService rather than a field, so the selected type is whatever
        /// that service currently holds, shared with any other reader of it.
        /// </summary>
        public virtual ConnectionDeviceType SelectedConnectionDeviceType
        {
            get => RuntimeValuesService.ConnectioneType;
            set
            {
                if (RuntimeValuesService.ConnectioneType != value)
                {
                    RuntimeValuesService.ConnectioneType = value;

                    RaisePropertyChanged(nameof(IsManinikinsSearchingAvailable));
                    RaisePropertyChanged(nameof(SelectedConnectionDeviceType));
                }

                // These notifications fire even when the value did not change, so assigning the
                // same type still re-reads every connection-dependent flag.
                RaisePropertyChanged(nameof(IsAnyDeviceConnected));
                RaisePropertyChanged(nameof(IsAnyDeviceConnectedAndNotBusy));
                RaisePropertyChanged(nameof(IsAnyManikinConnected));
                RaisePropertyChanged(nameof(IsDisconnectAllAvailable));
                RaisePropertyChanged(nameof(IsAnyAedConnected));
                RaisePropertyChanged(nameof(IsAnyDeviceBusy));
                RaisePropertyChanged(nameof(IsAnyAedDevices));
            }
        }
        
        public bool IsManinikinsSearching
        {
            get => isManinikinsSearching;
            set
            {
                if (isManinikinsSearching == value) return;

                SetProperty(ref isManinikinsSearching, value);
            }
        }
        
        /// <summary>
        /// Each of these flags queries ManikinsService on every read; nothing is cached, so
        /// bindings only see new values when a change notification is raised.
        /// </summary>
        public bool IsAnyDeviceConnected  => ManikinsService.GetConnectedDevices(SelectedConnectionDeviceType).Any();

        public bool IsAnyManikinConnected => ManikinsService.GetConnectedManikins(SelectedConnectionDeviceType).Any();

        public bool IsAnyAedConnected => ManikinsService.GetConnectedDevices(SelectedConnectionDeviceType).Any(item => item.DeviceFirmwareType == DeviceFirmwareType.Aed);

        /// <summary>
        /// Busy means at least one device of the selected type is connecting or disconnecting.
        /// </summary>
        public bool IsAnyDeviceBusy => ManikinsService.GetConnectingDevices(SelectedConnectionDeviceType).Any() || ManikinsService.GetDisconnectingDevices(SelectedConnectionDeviceType).Any();

        /// <summary>
        /// On USB the busy state is ignored and only a connected manikin counts. On BLE a device
        /// that is still connecting makes this false even if another device is connected.
        /// </summary>
        public bool IsAnyDeviceConnectedAndNotBusy => SelectedConnectionDeviceType == ConnectionDeviceType.Usb ? IsAnyManikinConnected : !IsAnyDeviceBusy && IsAnyDeviceConnected;

        /// <summary>
        /// Uses the overridable GetDevices, so a subclass that narrows the device list also changes
        /// this flag.
        /// </summary>
        public bool IsAnyAedDevices => IsBleProperAccess && GetDevices().Any();

        /// <summary>
        /// USB searching never depends on Bluetooth or location access; BLE searching needs
        /// IsBleProperAccess.
        /// </summary>
        public bool IsManinikinsSearchingAvailable => SelectedConnectionDeviceType != ConnectionDeviceType.Ble || IsBleProperAccess;
        
        public bool IsDFUModeEnabled
        {
            get => isDFUModeEnabled;
            set
            {
                if (isDFUModeEnabled == value)
                {
                    return;
                }

                isDFUModeEnabled = value;
                RaisePropertyChanged(nameof(IsDFUModeEnabled));
            }
        }
        #endregion

        #region Commands

        public MvxAsyncCommand SwitchConnectionDeviceTypeCommand { get; }

        public MvxAsyncCommand DisconnectAllManikinsCommand { get; }

        public MvxAsyncCommand StartSearchingManikinsByBleCommand { get; }

        public MvxAsyncCommand StopSearchingManikinsByBleCommand { get; }

        public MvxAsyncCommand StartSearchingManikinsByUsbCommand { get; }

        public MvxAsyncCommand StopSearchingManikinsByUsbCommand { get; }

        #endregion

        /// <summary>
        /// The semaphores are created here before any command can run, since the command handlers
        /// and refresh methods depend on them.
        /// </summary>
        public BaseDeviceViewModel(IManikinsService manikinsService,
                                      IDialogService dialogService,
                                      IMvxMessenger mvxMessenger,
                                      IPhoneActionService phoneActionService,
                                      IRuntimeValuesService runtimeValuesService,
                                      IDatabaseService databaseService,
                                      ISessionsService sessionsService) : base(mvxMessenger, phoneActionService)
        {
            RuntimeValuesService = runtimeValuesService;
            
            ManikinsService = manikinsService;
            
            DialogService = dialogService;

            DatabaseService = databaseService;

            SessionsService = sessionsService;
            
            manikinsItemSourceSync = new SemaphoreSlim(1, 1);
            removeManikinsSemaphore = new SemaphoreSlim(1, 1);
            
            StartSearchingManikinsByBleCommand = new MvxAsyncCommand(OnStartSearchingManikinsByBleAsync);
            StopSearchingManikinsByBleCommand = new MvxAsyncCommand(OnStopSearchingManikinsByBleAsync);
            StartSearchingManikinsByUsbCommand = new MvxAsyncCommand(OnStartSearchingManikinsByUsbAsync);
            StopSearchingManikinsByUsbCommand = new MvxAsyncCommand(OnStopSearchingManikinsByUsbAsync);
            DisconnectAllManikinsCommand = new MvxAsyncCommand(OnDisconnectAllManikinsAsync);
            SwitchConnectionDeviceTypeCommand = new MvxAsyncCommand(OnSwitchConnectionDeviceType);
        }

        #region Life Cycle
        
        /// <summary>
        /// Indicator cells are added before base initialization, so they sit in the collections
        /// before any device cell is sorted in.
        /// </summary>
        public override Task Initialize()
        {
            InitializeItems();

            return base.Initialize();
        }

        /// <summary>
        /// Starts the refresh timer, then starts the search for the selected type without awaiting
        /// it.
        /// </summary>
        public override void ViewAppeared()
        {
            InitializeSeraching();

            StartSearchingManikins().Forget();

            base.ViewAppeared();
        }

        /// <summary>
        /// Clearing the flag is what stops the refresh timer started in ViewAppeared; searching on
        /// the service is not stopped here.
        /// </summary>
        public override void ViewDisappeared()
        {
            IsManinikinsSearching = false;

            base.ViewDisappeared();
        }
        #endregion

        #region Subscribe/Unsubscribe

        protected override void Subscribe()
        {
            if (updateDeviceStatusMessageToken == null)
            {
                updateDeviceStatusMessageToken = MvxMessenger.Subscribe<UpdateDeviceStatusMessage>(OnUpdateDeviceStatusMessage);
            }

            if (deviceDisappearedStatusMessageToken == null)
            {
                deviceDisappearedStatusMessageToken = MvxMessenger.Subscribe<DeviceDisappearedMessage>(OnDeviceDisappearedStatusMessage);
            }

            if (renamedDeviceMessageMessageToken == null)
            {
                renamedDeviceMessageMessageToken = MvxMessenger.Subscribe<RenamedDeviceMessage>(OnDeviceNameChangedMessage);
            }

            base.Subscribe();
        }

        /// <summary>
        /// Tokens are disposed and set back to null so a later Subscribe call registers them again.
        /// </summary>
        protected override void Unsubscribe()
        {
            if (updateDeviceStatusMessageToken != null)
            {
                MvxMessenger.Unsubscribe<UpdateDeviceStatusMessage>(updateDeviceStatusMessageToken);
                updateDeviceStatusMessageToken.Dispose();
                updateDeviceStatusMessageToken = null;
            }

            if (deviceDisappearedStatusMessageToken != null)
            {
                MvxMessenger.Unsubscribe<DeviceDisappearedMessage>(deviceDisappearedStatusMessageToken);
                deviceDisappearedStatusMessageToken.Dispose();
                deviceDisappearedStatusMessageToken = null;
            }
            
            base.Unsubscribe();
        }
        #endregion

        #region OnChange

        protected override void IsBluetoothEnabledChange(bool value)
        {
            RaisePropertyChanged(nameof(IsManinikinsSearchingAvailable));

            base.IsBluetoothEnabledChange(value);
        }

        /// <summary>
        /// When Bluetooth access changes and BLE access is now proper, the search is restarted for
        /// the selected type; losing access does not stop it here.
        /// </summary>
        protected override void IsBluetoothAccessChange(bool value)
        {
            RaisePropertyChanged(nameof(IsManinikinsSearchingAvailable));

            base.IsBluetoothAccessChange(value);

            if (IsBleProperAccess)
            {
                StartSearchingManikins().Forget();
            }
        }
        
        protected override void IsLocationAvailableChange(bool value)
        {
            RaisePropertyChanged(nameof(IsManinikinsSearchingAvailable));

            base.IsLocationAvailableChange(value);
        }

        /// <summary>
        /// Same restart rule as for Bluetooth access: a search is started only when the combined
        /// BLE access check passes after the change.
        /// </summary>
        protected override void IsLocationAccessChange(bool value)
        {
            RaisePropertyChanged(nameof(IsManinikinsSearchingAvailable));

            base.IsLocationAccessChange(value);
            
            if (IsBleProperAccess)
            {
                StartSearchingManikins().Forget();
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// The setter writes the new type to RuntimeValuesService before ChangeConnectionType runs,
        /// so that method already sees the target type.
        /// </summary>
        private Task OnSwitchConnectionDeviceType()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, AppCenterConstants.Interactions.Button, "Switch Type Of Connection Button");
            
            SelectedConnectionDeviceType = SelectedConnectionDeviceType == ConnectionDeviceType.Ble ? ConnectionDeviceType.Usb : ConnectionDeviceType.Ble;

            
            return ChangeConnectionType();
        }
        
        private Task OnDisconnectAllManikinsAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, AppCenterConstants.Interactions.Button, "Disconnect All Button");

            return DisconnectAllDevices(SelectedConnectionDeviceType);
        }

        /// <summary>
        /// The loading dialog stays up for the whole switch and is disposed when the using block
        /// ends, even if a step throws.
        /// </summary>
        private async Task ChangeConnectionType()
        {
            using (var loadingSession = await DialogService.ShowLoadingSessionAsync(LoadingSessionType.SettingUp))
            {
                try
                {
                    // For a switch to BLE: USB devices are disconnected, the USB search is
                    // stopped, then the BLE search starts. The USB branch mirrors this.
                    if (SelectedConnectionDeviceType == ConnectionDeviceType.Ble)
                    {
                        await DisconnectAllDevices(ConnectionDeviceType.Usb);

                        await StopSearchingManikinsByUsbCommand.ExecuteAsync();
                        await StartSearchingManikinsByBleCommand.ExecuteAsync();
                    }
                    else
                    {
                        await DisconnectAllDevices(ConnectionDeviceType.Ble);

                        await StopSearchingManikinsByBleCommand.ExecuteAsync();
                        await StartSearchingManikinsByUsbCommand.ExecuteAsync();
                    }
                    
                    AnalyticProvider.TrackEvent("Manikins", AppCenterConstants.Interactions.Button, "Change Connection Type", AppCenterConstants.EventType.Regular, $"To {SelectedConnectionDeviceType}");
                }
                finally
                {
                    // Raised in finally so busy and AED bindings refresh even when disconnecting
                    // or searching failed.
                    await RaisePropertyChanged(nameof(IsAnyDeviceConnectedAndNotBusy));
                    await RaisePropertyChanged(nameof(IsAnyDeviceBusy));
                    await RaisePropertyChanged(nameof(IsAnyAedDevices));
                }
            };
        }
        
        /// <summary>
        /// Chooses the command by the currently selected type; anything other than USB uses BLE.
        /// </summary>
        private Task StartSearchingManikins()
        {
            if (SelectedConnectionDeviceType == ConnectionDeviceType.Usb)
            {
                return StartSearchingManikinsByUsbCommand.ExecuteAsync();
            }

            return StartSearchingManikinsByBleCommand.ExecuteAsync();
        }

        private Task StopSearchingManikins()
        {
            if (SelectedConnectionDeviceType == ConnectionDeviceType.Usb)
            {
                return StopSearchingManikinsByUsbCommand.ExecuteAsync();
            }

            return StopSearchingManikinsByBleCommand.ExecuteAsync();
        }
        
        /// <summary>
        /// Looks for the device's cell by Id in the BLE collection first, then the USB one; if
        /// neither holds it, nothing is refreshed.
        /// </summary>
        private void RefreshCellUI(ZalrevelDevice device)
        {
            lock (refreshingLock)
            {
                var cell = BleManikinsItemSource.FirstOrDefault(i => i is BaseDeviceItemViewModel && ((BaseDeviceItemViewModel)i).Device.Id == device.Id);

                if (cell == null)
                {
                    cell = UsbManikinsItemSource.FirstOrDefault(i => i is BaseDeviceItemViewModel && ((BaseDeviceItemViewModel)i).Device.Id == device.Id);
                }
                
                if (cell is BaseDeviceItemViewModel singleSelectItemViewModel)
                {
                    singleSelectItemViewModel.RefreshUI();
                }
            }
        }

        /// <summary>
        /// Bluetooth and location status are refreshed first so the access check below uses current
        /// values; without proper access the BLE search is not started.
        /// </summary>
        private async Task OnStartSearchingManikinsByBleAsync()
        {
            await RefreshLocationAndBluetoothStatus();

            if (IsBleProperAccess)
            {
                await ManikinsService.StartSearchingDevicesAsync(ConnectionDeviceType.Ble);
            }
        }

        private Task OnStopSearchingManikinsByBleAsync() => ManikinsService.StopSearchingDevicesAsync(ConnectionDeviceType.Ble);

        private Task OnStartSearchingManikinsByUsbAsync() => ManikinsService.StartSearchingDevicesAsync(ConnectionDeviceType.Usb);

        private Task OnStopSearchingManikinsByUsbAsync() => ManikinsService.StopSearchingDevicesAsync(ConnectionDeviceType.Usb);

        #endregion
        
        #region Handle collection


        /// <summary>
        /// Rebuilds the cells of the selected type's collection by diffing against GetDevices:
        /// unseen devices are added, and devices no longer reported are removed. Errors are tracked
        /// and swallowed, so a failed tick does not stop the timer.
        /// </summary>
        protected virtual async Task RefreshDeviceCollection()
        {
            try
            {
                await manikinsItemSourceSync.WaitAsync();
                
                var itemSource = SelectedConnectionDeviceType == ConnectionDeviceType.Ble ? BleManikinsItemSource : UsbManikinsItemSource;

                ManikinsService.UpdateNewDevicesAsync(SelectedConnectionDeviceType);

                var devices = GetDevices();

                // Deferred query over itemSource: it is evaluated at each use, so at the removal
                // step it also contains cells added just above. Those are still in devices, so
                // they are never removed.
                var currentDevices = itemSource.Where(m => m is BaseDeviceItemViewModel).Select(m => (m as BaseDeviceItemViewModel)?.Device);
                // Devices are compared with ManikinComparer. Sorting on a bool puts not-connected
                // devices before connected ones, then orders by signal strength ascending. OrderBy
                // buffers the whole result before the loop runs, so adding cells does not change
                // what is iterated.
                var newDevices = devices.Except(currentDevices, new ManikinComparer()).OrderBy(d => d.State == DeviceState.Connected).ThenBy(d => d.BleDevice?.SignalStrengthDbm);

                if (newDevices.Count() > 0)
                {
                    foreach (var newDevice in newDevices)
                    {
                        var deviceCell = CreateDeviceItem(newDevice);
                           
                        // Each new cell is inserted at its sorted position using
                        // DeviceSignalStrenghComparer, so the final order comes from that
                        // comparer, not from the order above.
                        itemSource.AddSorted(deviceCell, new DeviceSignalStrenghComparer());
                    }
                }

                var removeDevices = currentDevices.Except(devices, new ManikinComparer());

                if (removeDevices.Count() > 0)
                {
                    // Cells are matched to removed devices by Id. A cell whose battery state is
                    // still loading is kept for now, and a later tick removes it once loading
                    // ends.
                    var removedDevicesItems = itemSource.Where(m => m is BaseDeviceItemViewModel bleManikinItemViewModel
                                                               && removeDevices.Any(d => d?.Id == bleManikinItemViewModel?.Device?.Id) && !bleManikinItemViewModel.IsBatteryStateLoading);

                    var removesCells = removedDevicesItems.Cast<BaseDeviceItemViewModel>().ToArray();

                    // Zero delay makes the removal immediate. It still waits on
                    // removeManikinsSemaphore behind any delayed removal queued by a disappearance
                    // message.
                    await RemoveDevices(itemSource, TimeSpan.Zero, removesCells);
                }
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
            finally
            {
                manikinsItemSourceSync.Release();
            }
        }
        
        /// <summary>
        /// Only the selected type's collection is searched, so a rename of a device on the other
        /// connection type raises nothing.
        /// </summary>
        protected virtual void OnDeviceNameChangedMessage(RenamedDeviceMessage message)
        {
            var cell = SelectedConnectionDeviceType == ConnectionDeviceType.Ble ?
                                                                BleManikinsItemSource.Where(i => i is BaseDeviceItemViewModel).Cast<BaseDeviceItemViewModel>().FirstOrDefault(i => i.Device.Id == message.Device.Id) :
                                                                UsbManikinsItemSource.Where(i => i is BaseDeviceItemViewModel).Cast<BaseDeviceItemViewModel>().FirstOrDefault(i => i.Device.Id == message.Device.Id);
            cell?.RaiseNameChanged();
        }

        /// <summary>
        /// The searching indicator for USB is added only on UWP; the BLE one is added on every
        /// platform when the indicator is available.
        /// </summary>
        protected virtual void InitializeItems()
        {
            if (IsSearchingIndicatorAvailable)
            {
                BleManikinsItemSource.Add(new SearchingIndicatorItemViewModel(Resources.ManikinsView_Searching_BLE));

                if (DeviceInfo.Platform == DevicePlatform.UWP)
                {
                    UsbManikinsItemSource.Add(new SearchingIndicatorItemViewModel(Resources.ManikinsView_Searching_USB));
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to narrow the list; the base returns all scanned manikins of the
        /// selected type.
        /// </summary>
        protected virtual IEnumerable<ZalrevelDevice> GetDevices()
        {
            return ManikinsService.GetScannedManikins(SelectedConnectionDeviceType);
        }
        
        /// <summary>
        /// Cell type follows the selected type, not the device: on USB the device is passed on as a
        /// ManikinDevice.
        /// </summary>
        protected virtual BaseDeviceItemViewModel CreateDeviceItem(ZalrevelDevice device, bool isEnable = true)
        {
            if (SelectedConnectionDeviceType == ConnectionDeviceType.Usb)
            {
                return new UsbManikinItemViewModel(device as ManikinDevice, isEnable, AnalyticsTitle);
            }

            return new BleDeviceItemViewModel(device, isEnable, AnalyticsTitle);
        }

        /// <summary>
        /// Runs one refresh immediately, then every five seconds. The timer callback returns false
        /// to stop itself once searching is cleared or ManikinsService is null.
        /// </summary>
        private void InitializeSeraching()
        {
            IsManinikinsSearching = true;

            RefreshDeviceCollection().Forget();

            Device.StartTimer(TimeSpan.FromSeconds(DevicesListRefreshingPeriodInSec), () =>
            {
                if (ManikinsService == null || !IsManinikinsSearching)
                {
                    return false;
                }
                
                RefreshDeviceCollection().Forget();
                
                return true;
            });
        }

        /// <summary>
        /// The optional delay runs while the semaphore is held, so removals queue up. For example,
        /// two disappearance messages with a delay of two seconds each finish about four seconds
        /// after the first arrives.
        /// </summary>
        protected virtual async Task RemoveDevices(MvxObservableCollection<BaseItemViewModel> itemSource, TimeSpan delay, params BaseDeviceItemViewModel[] removedDevices)
        {
            try
            {
                await removeManikinsSemaphore.WaitAsync();

                if (delay != TimeSpan.Zero)
                {
                    await Task.Delay(delay);
                }
                
                foreach (var device in removedDevices)
                {
                    itemSource.Remove(device);
                }

                // Removing cells can change which devices are connected or busy, so the dependent
                // flags are re-raised after the removals.
                await RaisePropertyChanged(nameof(IsAnyDeviceConnectedAndNotBusy));
                await RaisePropertyChanged(nameof(IsAnyDeviceBusy));
                await RaisePropertyChanged(nameof(IsAnyAedDevices));

                await RaisePropertyChanged(nameof(IsDisconnectAllAvailable));
            }
            finally
            {
                removeManikinsSemaphore.Release();
            }
        }

        /// <summary>
        /// Snapshots the cells with ToList so disconnect commands can change the collection during
        /// the loop. Disconnects run one at a time; the first exception ends the loop and is only
        /// tracked.
        /// </summary>
        private async Task DisconnectAllDevices(ConnectionDeviceType connectionDeviceType)
        {
            try
            {
                var itemModels = (connectionDeviceType == ConnectionDeviceType.Ble ? BleManikinsItemSource : UsbManikinsItemSource).Where(i => i is BaseDeviceItemViewModel).Cast<BaseDeviceItemViewModel>().ToList();

                foreach (var bleManikinItemViewModel in itemModels)
                {
                    await bleManikinItemViewModel.DisconnectCommand.ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The collection is chosen by whether the device has a BleDevice, not by the selected
        /// type, so disappearances on either connection are handled. Removal is started without
        /// awaiting and honors the message's delay.
        /// </summary>
        protected virtual void OnDeviceDisappearedStatusMessage(DeviceDisappearedMessage message)
        {
            var evItemSource = message.Device.BleDevice != null ? BleManikinsItemSource : UsbManikinsItemSource;
            var item = evItemSource.FirstOrDefault(i => (i as BaseDeviceItemViewModel)?.Device?.Id == message.Device.Id);
            if (item == null)
            {
                return;
            }

            var bleDeviceItemViewModel = item as BaseDeviceItemViewModel;

            RemoveDevices(evItemSource, message.Delay, new [] {bleDeviceItemViewModel}).Forget();
        }

        /// <summary>
        /// A status change on any device can affect every connection flag, so all are raised before
        /// the device's own cell is refreshed.
        /// </summary>
        protected virtual void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            RaisePropertyChanged(nameof(IsAnyDeviceConnectedAndNotBusy));
            RaisePropertyChanged(nameof(IsAnyDeviceBusy));
            RaisePropertyChanged(nameof(IsAnyAedDevices));
            RaisePropertyChanged(nameof(IsAnyDeviceConnected));
            RaisePropertyChanged(nameof(IsAnyManikinConnected));
            RaisePropertyChanged(nameof(IsAnyAedConnected));
            RaisePropertyChanged(nameof(IsDisconnectAllAvailable));
            RefreshCellUI(message.Device);
        }

        /// <summary>
        /// The Bluetooth flag is always updated, but the BLE search is only started or stopped
        /// while BLE is selected. Commands run on the main thread.
        /// </summary>
        protected override void OnBluetoothStateChanged(object sender, BluetoothStateEventArgs e)
        {
            IsBluetoothEnabled = e.IsTurnOn;

            if (SelectedConnectionDeviceType == ConnectionDeviceType.Usb) return;
            
            if (IsBluetoothEnabled)
            {
                MainThread.BeginInvokeOnMainThread(() => StartSearchingManikinsByBleCommand.Execute());
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => StopSearchingManikinsByBleCommand.Execute());
            }
        }

        /// <summary>
        /// Location loss stops the search of the selected type, including USB, and location
        /// returning restarts it.
        /// </summary>
        protected override void OnLocationStateMessage(LocationStateMessage message)
        {
            IsLocationAvailable = message.IsLocationAvailable;

            if (IsLocationAvailable)
            {
                StartSearchingManikins().Forget();
            }
            else
            {
                StopSearchingManikins().Forget();
            }
        }
        #endregion
    }
}
