/*
 * View model for a device list screen that switches between scanned AED devices and manikins
 * through IsOnlyAed. Changing that flag clears the list for the selected connection type, starts a
 * refresh, retitles the searching indicators, may prompt setup for an unconfigured AED, and raises
 * the properties that depend on the mode. GetDevices gives the base class whichever scanned set
 * applies, and CreateDeviceItem checks each AED as its item is built. A shared flag stops a second
 * setup dialog from opening while one is still awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Devices.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.Internals;

namespace SkillReporter.Core.Presentation.ViewModels.Devices
{
    public class DeviceManagementViewModel : BaseDeviceViewModel
    {
        private readonly IEnvironmentConfigurationService configurationService;
        /// <summary>
        /// Set to false while a setup dialog from TrackNotConfiguredAedDevice is awaited, so
        /// overlapping checks from the toggle and from item creation don't open another; a finally
        /// block restores it even if the dialog throws.
        /// </summary>
        private bool isNotConfiguredEnable = true;
        private string title = Resources.MenuView_Item_Devices;
        public override string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public override string AnalyticsTitle => "Device Management View";

        public override bool IsSearchingIndicatorAvailable => true;

        /// <summary>
        /// Only the kind being listed counts: in AED mode with manikins connected but no AED
        /// connected, disconnect-all is unavailable.
        /// </summary>
        public override bool IsDisconnectAllAvailable => IsOnlyAed ? IsAnyAedConnected : IsAnyManikinConnected;

        private bool isOnlyAed;
        public bool IsOnlyAed
        {
            get => isOnlyAed;
            set
            {
                if (isOnlyAed == value)
                {
                    return;
                }

                // Because of the early return above, these side effects run only on a real change
                // of mode.
                if (SetProperty(ref isOnlyAed, value))
                {
                    // ResetCollection runs first, so the refresh it starts already reads
                    // GetDevices under the new mode; the setup check is fire-and-forget and does
                    // not block the setter.
                    ResetCollection();
                    ChangeSearchingText();
                    TrackNotConfiguredAedDevice().Forget();
                    RaisePropertyChanged(() => IsAedDevicesEmpty);
                    RaisePropertyChanged(() => IsDisconnectAllAvailable);
                    AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, IsOnlyAed ? "AED" : "Manikins", EventType.Screen);
                }
            }
        }

        //Note: we hide AED cause it's not used in RQI
        public bool IsAedSupported => DeviceInfo.Idiom != DeviceIdiom.Desktop && !configurationService.Configuration.IsRQI;

        /// <summary>
        /// False in manikin mode whatever the list holds; true only in AED mode with BLE access and
        /// no scanned AEDs.
        /// </summary>
        public bool IsAedDevicesEmpty => IsOnlyAed && IsBleProperAccess && !ManikinsService.GetScannedAedDevices().Any();

        public MvxAsyncCommand SetUpCommand { get; }
        public MvxAsyncCommand LearnMoreCommand { get; }

        public DeviceManagementViewModel(IManikinsService manikinsService,
            IDialogService dialogService,
            IMvxMessenger mvxMessenger,
            IPhoneActionService phoneActionService,
            IRuntimeValuesService runtimeValuesService,
            IDatabaseService databaseService,
            ISessionsService sessionsService,
            IEnvironmentConfigurationService configurationService)
            : base(manikinsService, dialogService, mvxMessenger, phoneActionService, runtimeValuesService, databaseService, sessionsService)
        { 
            this.configurationService = configurationService;
            SetUpCommand = new MvxAsyncCommand(OnSetUpAsync);
            LearnMoreCommand = new MvxAsyncCommand(OnLearnMoreAsync);
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            // Re-raised so that bindings read the current mode once the view exists.
            RaisePropertyChanged(() => IsOnlyAed);
        }

        public override void ViewAppeared()
        {
            // Only BLE list entries that are device items are refreshed; the type filter skips
            // rows such as the searching indicator.
            BleManikinsItemSource.Where(d => d is BaseDeviceItemViewModel)
                .Cast<BaseDeviceItemViewModel>()
                .ForEach(i => i.RefreshUI());

            base.ViewAppeared();
        }

        /// <summary>
        /// In AED mode the selected connection type is not passed, so the same AED list is returned
        /// for BLE and USB.
        /// </summary>
        protected override IEnumerable<ZalrevelDevice> GetDevices() => IsOnlyAed ? ManikinsService.GetScannedAedDevices() : ManikinsService.GetScannedManikins(SelectedConnectionDeviceType);

        protected override async Task RefreshDeviceCollection()
        {
            await base.RefreshDeviceCollection();
            // Raised after the base refresh, so the empty state reflects the updated list.
            await RaisePropertyChanged(() => IsAedDevicesEmpty);
        }

        protected override BaseDeviceItemViewModel CreateDeviceItem(ZalrevelDevice device, bool isEnable = true)
        {
            // Each AED item triggers a setup check for that specific device; every other device
            // goes straight to the base item creation.
            if(device is AedDevice aed)
            {
                TrackNotConfiguredAedDevice(aed).Forget();
            }

            return base.CreateDeviceItem(device, isEnable);
        }

        private void ResetCollection()
        {
            // Only the list of the selected connection type is cleared and the other list keeps
            // its items; ToArray snapshots the items before RemoveDevices gets the same
            // collection.
            if (SelectedConnectionDeviceType == Models.Enums.ConnectionDeviceType.Ble)
            {
                var currentItemSource = BleManikinsItemSource.Where(d => d is BaseDeviceItemViewModel).Cast<BaseDeviceItemViewModel>().ToArray();
                if (currentItemSource.Any())
                {
                    RemoveDevices(BleManikinsItemSource, TimeSpan.Zero, currentItemSource).Forget();
                }
            }
            else
            {
                var currentItemSource = UsbManikinsItemSource.Where(d => d is BaseDeviceItemViewModel).Cast<BaseDeviceItemViewModel>().ToArray();
                if (currentItemSource.Any())
                {
                    RemoveDevices(UsbManikinsItemSource, TimeSpan.Zero, currentItemSource).Forget();
                }
            }

            // Runs even when nothing was removed, so the list is refilled for the new mode.
            RefreshDeviceCollection().Forget();
        }

        private void ChangeSearchingText()
        {
            // Both lists are retitled whatever the selected connection type; a list without an
            // indicator is skipped, and SingleOrDefault throws if one holds two indicators.
            if(BleManikinsItemSource.SingleOrDefault(i => i is SearchingIndicatorItemViewModel) is SearchingIndicatorItemViewModel searchingIndicatorItemViewModelBle)
                searchingIndicatorItemViewModelBle.Text = IsOnlyAed ? string.Format(Resources.ManikinsView_Searching_AED_Mask, "AED Trainer") : Resources.ManikinsView_Searching_BLE;

            if (UsbManikinsItemSource.SingleOrDefault(i => i is SearchingIndicatorItemViewModel) is SearchingIndicatorItemViewModel searchingIndicatorItemViewModelUSB)
                searchingIndicatorItemViewModelUSB.Text = IsOnlyAed ? string.Format(Resources.ManikinsView_Searching_AED_Mask, "AED Trainer") : Resources.ManikinsView_Searching_USB;
        }

        private Task OnSetUpAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Set up", EventType.Screen);

            // Setup is opened through the same dialog call that the automatic unconfigured-AED
            // check uses.
            return DialogService.ShowStartSetupAedAsync(false);
        }

        private Task OnLearnMoreAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Action, "Learn More", EventType.Screen);

            // The event is tracked before the external browser page is opened.
            return Browser.OpenAsync("https://www.vendor.example/aedtrainer/");
        }

        private async Task TrackNotConfiguredAedDevice(AedDevice device = null)
        {
            // Acts only in AED mode, when no setup dialog is pending and the configuration's IsRQI
            // flag is off.
            if (IsOnlyAed && isNotConfiguredEnable && !configurationService.Configuration.IsRQI)
            {
                if (device is null)
                {
                    // Called with no device, as from the IsOnlyAed setter, it falls back to the
                    // first scanned AED that is not configured.
                    device = ManikinsService.GetScannedAedDevices().FirstOrDefault(i => !i.IsConfigured);
                }

                // A null device gives null here rather than false, so no dialog opens when no
                // unconfigured AED is found.
                if (device?.IsConfigured == false)
                {
                    try
                    {
                        // Cleared before the await so that checks made while the dialog is open
                        // return without showing another.
                        isNotConfiguredEnable = false;

                        await DialogService.ShowStartSetupAedAsync(false);
                    }
                    finally
                    {
                        isNotConfiguredEnable = true;
                    }
                }
            }
        }
    }
}
