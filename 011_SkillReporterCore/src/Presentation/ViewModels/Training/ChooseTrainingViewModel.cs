/*
 * Drives the training-mode menu: it builds the list of training options, starts the device scan
 * and keeps polling for new devices while the view is shown. Initialize fills ItemSource once.
 * ViewCreated checks permissions and starts scanning. ViewAppeared offers AED setup and starts a
 * five-second timer. ViewDisappeared clears IsManinikinsSearching, which stops the timer on its
 * next tick. Each timer tick can prompt setup for a newly found unconfigured AED and recomputes
 * whether a connected manikin needs a forced update. Both the appearance call and the timer share
 * the isNotConfiguredEnable guard, so only one setup prompt runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Training.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SkillReporter.Core.Presentation.ViewModels.Training
{
    public class ChooseTrainingViewModel : BasePermissionsViewModel
    {
        #region Constant value fields

        /// <summary>
        /// The interval between ticks of the polling timer started in InitializeSearching.
        /// </summary>
        private const int DevicesListRefreshingPeriodInSec = 5;
        private const string AedHelpLink = "https://helpcenter.example/HelpCenter/s/article/" +
                                       "QCPR-App-How-to-get-started-with-AED-Trainer";

        #endregion

        #region Immutable Dependencies

        private readonly IManikinsService manikinsService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly ISettingService settingService;
        private readonly IDialogService dialogService;
        private readonly IEnvironmentConfigurationService configurationService;

        #endregion

        /// <summary>
        /// Starts as the localized training title; the Title setter replaces it only when the new
        /// value differs, so repeated equal assignments raise no change notification.
        /// </summary>
        private string _title = SkillReporter.Core.Presentation.Localization.Resources.TrainingView_Title;

        #region Public properties

        public override string AnalyticsTitle => "Choose Training View";

        public MvxObservableCollection<BaseItemViewModel> ItemSource { get; } = new MvxObservableCollection<BaseItemViewModel>();

        /// <summary>
        /// Due to unconfigured pro users are hard to mistake with trial users make them all as beta and some extra work
        /// </summary>
        public bool? IsBetaVersion { get; }

        public override string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// This is true when no AED setup prompt is running. TrySetupAedDevice sets it to false for
        /// the duration of a prompt and restores it in its finally block, so overlapping calls from
        /// ViewAppeared and the timer return early instead of stacking dialogs.
        /// </summary>
        private bool isNotConfiguredEnable = true;
        private bool isManinikinsSearching;

        /// <summary>
        /// This also serves as the timer's keep-running flag: once it is false, the next tick
        /// returns false and Device.StartTimer stops repeating.
        /// </summary>
        public bool IsManinikinsSearching
        {
            get => isManinikinsSearching;
            private set
            {
                if (isManinikinsSearching == value)
                    return;

                isManinikinsSearching = value;
                RaisePropertyChanged(() => IsManinikinsSearching);
            }
        }

        private bool hasOutdatedManikin;
        /// <summary>
        /// The timer callback recomputes this on every tick, so the view can show or hide the
        /// update hint while the screen is open.
        /// </summary>
        public bool HasConnectedOutdatedManikin
        {
            get => hasOutdatedManikin;
            private set
            {
                if (hasOutdatedManikin == value)
                    return;

                hasOutdatedManikin = value;
                RaisePropertyChanged(() => HasConnectedOutdatedManikin);
            }
        }

        public MvxAsyncCommand OpenCPRModeCommand { get; }
        public MvxAsyncCommand OpenHPCPRModeCommand { get; }
        public MvxAsyncCommand OpenAEDOnlyModeCommand { get; }
        public MvxAsyncCommand OpenChokingInfantModeCommand { get; }
        public MvxAsyncCommand OpenCprGameCommand { get; }
        public MvxAsyncCommand LearnMoreAedCommand { get; }
        public MvxAsyncCommand HowToUpdateCommand { get; }

        #endregion

        #region Constructors

        public ChooseTrainingViewModel(IMvxMessenger mvxMessenger,
                                       IPhoneActionService phoneActionService,
                                       IManikinsService manikinsService,
                                       IRuntimeValuesService runtimeValuesService,
                                       ISettingService settingService,
                                       IDialogService dialogService,
                                       IEnvironmentConfigurationService configurationService)
            : base(mvxMessenger, phoneActionService)
        {
            this.manikinsService     = manikinsService;
            this.runtimeValuesService = runtimeValuesService;
            this.settingService      = settingService;
            this.dialogService       = dialogService;
            this.configurationService = configurationService;

            // IsBetaVersion is assigned only outside the RQI configuration, through Invert() on
            // IsFreeUser. It stays null when IsFreeUser is null or the configuration is RQI.
            if (!this.configurationService.Configuration.IsRQI)
                IsBetaVersion = settingService.IsFreeUser?.Invert();
            
            OpenCPRModeCommand        = new MvxAsyncCommand(OnCPRModeAsync);
            OpenHPCPRModeCommand      = new MvxAsyncCommand(OnHPCPRModeAsync);
            OpenAEDOnlyModeCommand    = new MvxAsyncCommand(OnAEDOnlyModeAsync);
            OpenChokingInfantModeCommand    = new MvxAsyncCommand(OnChokingInfantAsync);
            OpenCprGameCommand        = new MvxAsyncCommand(OnCprGameAsync);
            LearnMoreAedCommand       = new MvxAsyncCommand(OnLearnMoreAedAsync);
            HowToUpdateCommand        = new MvxAsyncCommand(OnHowToUpdateAsync);
        }

        #endregion

        #region Base overrides

        /// <summary>
        /// Orientation is unlocked before the list is built. InitializeItemSource adds items
        /// without clearing the list first, so it relies on Initialize running once per instance.
        /// </summary>
        public override Task Initialize()
        {
            PhoneActionService.UnlockOrientation();
            InitializeItemSource();
            return base.Initialize();
        }

        public override void ViewCreated()
        {
            // The task is not awaited; StartSearchingDevice catches its own exceptions, so a
            // failure cannot go unobserved here.
            StartSearchingDevice().Forget();
            base.ViewCreated();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The delayed AED check runs without being awaited, and the polling timer then starts
            // on every appearance.
            TrySetupAedDevice(isDelay: true).Forget();
            InitializeSearching();
        }

        public override void ViewDisappeared()
        {
            IsManinikinsSearching = false;
            base.ViewDisappeared();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command handler records an analytics event under this view's title, then navigates
        /// or opens a page.
        /// </summary>
        private Task OnCPRModeAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, eventName: "CPR Button");
            return NavigationService.NavigateTrainingDevicesAsync(TrainingNavigationType.CPR);
        }

        private Task OnHPCPRModeAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, eventName: "HPCPR Button");
            return NavigationService.NavigateTrainingDevicesAsync(TrainingNavigationType.HPCPR);
        }

        private Task OnAEDOnlyModeAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, eventName: "AED Button");
            return NavigationService.NavigateAedControlAsync(true);
        }

        private Task OnChokingInfantAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, eventName: "Choking Infant Button");
            return NavigationService.NavigateTrainingDevicesAsync(TrainingNavigationType.ChokingBaby);
        }

        private Task OnCprGameAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, eventName: "CPR Game Button");
            return NavigationService.NavigateTrainingDevicesAsync(TrainingNavigationType.CPRGame);
        }

        private Task OnLearnMoreAedAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, eventName: "Learn more aed");
            // Opens the AED help article in the system browser through Xamarin.Essentials.
            return Browser.OpenAsync(AedHelpLink);
        }

        private Task OnHowToUpdateAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, eventName: "How to update Link");
            return Browser.OpenAsync("https://helpcenter.example/HelpCenter/s/article/Update-the-software-on-your-manikins");
        }

        #endregion

        #region Private methodsritems

        /// <summary>
        /// The order of additions sets the menu order. CPR is always first and the CPR game always
        /// last. AED, HPCPR and choking infant are added only when their conditions hold.
        /// </summary>
        private void InitializeItemSource()
        {
            ItemSource.Add(new TrainingNavigationItemViewModel(TrainingNavigationType.CPR, OpenCPRModeCommand));

            if (DeviceInfo.Idiom != DeviceIdiom.Desktop && !configurationService.Configuration.IsRQI)  // No bluetooth in win
                ItemSource.Add(new TrainingNavigationItemViewModel(TrainingNavigationType.Aed, OpenAEDOnlyModeCommand, false, true));

            // When IsFreeUser has a value, its Invert() decides; when it is null, IsRQI decides.
            // For example, IsFreeUser null with IsRQI true adds HPCPR, and IsFreeUser null with
            // IsRQI false omits it. A null IsBetaVersion passes false as the beta flag.
            if (settingService.IsFreeUser?.Invert() ?? configurationService.Configuration.IsRQI)  // only for pro users
                ItemSource.Add(new TrainingNavigationItemViewModel(TrainingNavigationType.HPCPR, OpenHPCPRModeCommand, IsBetaVersion.GetValueOrDefault()));

            if (!configurationService.Configuration.IsRQI)
                ItemSource.Add(new TrainingNavigationItemViewModel(TrainingNavigationType.ChokingBaby, OpenChokingInfantModeCommand));
            
            ItemSource.Add(new TrainingNavigationItemViewModel(TrainingNavigationType.CPRGame, OpenCprGameCommand));
        }

        private async Task StartSearchingDevice()
        {
            try
            {
                // Permissions are refreshed, and missing ones requested, before the scan starts.
                // Any exception from either step goes to AsyncErrorHandler, because the caller
                // discards the task.
                await RefreshLocationAndBluetoothStatus(requestMissingPermission: true);
                await manikinsService.StartSearchingDevicesAsync(runtimeValuesService.ConnectioneType);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This returns immediately while another prompt is active or under RQI. Without an
        /// explicit aed, it takes the first unconfigured device from the scanned AEDs. A null aed
        /// makes `aed?.IsConfigured == false` evaluate to false, so no dialog appears when none is
        /// found.
        /// </summary>
        private async Task TrySetupAedDevice(AedDevice aed = null, bool isDelay = false)
        {
            if (!isNotConfiguredEnable || configurationService.Configuration.IsRQI)
                return;

            try
            {
                isNotConfiguredEnable = false;

                if (aed == null)
                {
                    var aeds = manikinsService.GetScannedAedDevices();
                    aed = aeds.FirstOrDefault(i => !i.IsConfigured);
                }

                if (aed?.IsConfigured == false)
                {
                    // Only the ViewAppeared path passes isDelay, which waits one second before
                    // showing the setup dialog; timer-driven prompts show it at once.
                    if (isDelay)
                        await Task.Delay(1000);

                    await dialogService.ShowStartSetupAedAsync(false);
                }
            }
            finally
            {
                // The guard is reset even when the dialog throws, otherwise every later setup
                // prompt would be suppressed.
                isNotConfiguredEnable = true;
            }
        }

        private void InitializeSearching()
        {
            // The flag must be true before the timer starts, otherwise the first tick would return
            // false and end polling at once.
            IsManinikinsSearching = true;
            Device.StartTimer(TimeSpan.FromSeconds(DevicesListRefreshingPeriodInSec), () =>
            {
                if (!IsManinikinsSearching)
                    return false;

                // The update result is enumerated directly; a null result yields no device through
                // the null-conditional call. Only the first device with AED firmware is considered
                // on each tick.
                var device = manikinsService
                    .UpdateNewDevicesAsync(runtimeValuesService.ConnectioneType)
                    ?.FirstOrDefault(i => i.DeviceFirmwareType == DeviceFirmwareType.Aed);

                // The type pattern also rejects null and any device with AED firmware that is not
                // an AedDevice instance.
                if (device is AedDevice aed && !aed.IsConfigured)
                    TrySetupAedDevice(aed).Forget();

                // This is true when any BLE-connected manikin's BleDevice reports
                // HasForceUpdatableVersion; a null manikin collection gives false.
                HasConnectedOutdatedManikin = manikinsService.GetConnectedManikins(ConnectionDeviceType.Ble)
                                                             ?.Any(d => d.BleDevice.HasForceUpdatableVersion()) ?? false;

                // Returning true makes Device.StartTimer schedule the next tick after another five
                // seconds.
                return true;
            });
        }

        #endregion
    }
}
