/*
 * Runs the learner's step-by-step session setup, with Configuration as the current step: Protocol,
 * Cycle or Guideline. The continue and back commands move between steps based on the chosen
 * protocol and on the firmware and family of the manikin captured in Initialize. Once no further
 * steps apply, NavigateToTraining copies the guideline, compression target and pre-ventilation
 * choice into SettingService and opens auto training. While subscribed, the view goes back if that
 * manikin disappears. Exit disconnects every device and closes to the welcome view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Constants;

namespace SkillReporter.Core.Presentation.ViewModels.Learner
{
    public class SessionConfigurationViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// This becomes the starting Guideline in the constructor; Little Anne manikins are set to
        /// Aha separately in OnContunieAsync.
        /// </summary>
        private const GuidelineType DefaultGuidline = GuidelineType.Aha;
        private readonly IManikinsService manikinsService;
        private readonly IRuntimeValuesService runtimeValuesService;

        private string title = Resources.LearnerView_Title;

        private SessionConfiguration configuration;
        private ResuscitationProtocolType protocol;
        private GuidelineType guideline;
        private ChestCompressionTargetType chestCompressionTarget;
        /// <summary>
        /// Set once in Initialize to the first connected manikin and not refreshed on later device
        /// updates; it is null before Initialize or when none is connected, and the availability
        /// getters then return false.
        /// </summary>
        private ManikinDevice manikin;

        private MvxSubscriptionToken updateDeviceStatusMessageToken;

        #endregion

        #region Properties

        public override string Title
        {
            get => title;

            set
            {
                // The comparison ignores case, so assigning "ABC" over "abc" keeps the old casing
                // and raises no notification.
                if (string.Equals(title, value, StringComparison.OrdinalIgnoreCase))
                    return;

                title = value;

                RaisePropertyChanged(() => Title);
            }
        }

        public override string AnalyticsTitle => "Session Configuration View";

        public SessionConfiguration Configuration
        {
            get => configuration;

            set
            {
                if (configuration == value)
                    return;

                // Every step change re-evaluates IsContinueEnabled for the bound button.
                if (SetProperty(ref configuration, value))
                    RaisePropertyChanged(nameof(IsContinueEnabled));
            }
        }
        public ResuscitationProtocolType Protocol
        {
            get => protocol;

            set
            {
                if (protocol == value)
                    return;

                if (SetProperty(ref protocol, value))
                {
                    RaisePropertyChanged(nameof(IsContinueEnabled));
                    RaisePropertyChanged(nameof(IsPreVentilationsEnabled));
                }

                // This sits outside the SetProperty check, so availability is re-raised on any
                // protocol assignment that passes the equality guard.
                RaisePropertyChanged(() => IsPreVentilationsAvailable);
            }
        }
        public ChestCompressionTargetType ChestCompressionTarget
        {
            get => chestCompressionTarget;

            set
            {
                if (chestCompressionTarget == value)
                    return;

                if (SetProperty(ref chestCompressionTarget, value))
                    RaisePropertyChanged(nameof(IsContinueEnabled));
            }
        }
        public GuidelineType Guideline
        {
            get => guideline;

            set
            {
                if (guideline == value)
                    return;

                if (SetProperty(ref guideline, value))
                    RaisePropertyChanged(nameof(IsContinueEnabled));
            }
        }

        public bool IsContinueEnabled
        {
            get
            {
                // Only the three known steps enable Continue; any other SessionConfiguration value
                // disables it.
                return Configuration switch
                {
                    SessionConfiguration.Protocol => true,
                    SessionConfiguration.Cycle => true,
                    SessionConfiguration.Guideline => true,
                    _ => false
                };
            }
        }
        /// <summary>
        /// Depends only on the protocol. NavigateToTraining stores this value, not
        /// IsPreVentilationsAvailable, in settings.
        /// </summary>
        public bool IsPreVentilationsEnabled => Protocol != ResuscitationProtocolType.Compressions;
        public bool IsPreVentilationsAvailable
        {
            get
            {
                if (Protocol == ResuscitationProtocolType.Compressions)
                    return false;

                if (manikin == null)
                    return false;

                // For Little Junior, the connected firmware version is used, falling back to the
                // advertised one. The version must be strictly newer than
                // AppConstants.OutdatedLittleFirmwareVersion, so an equal version counts as
                // unavailable. BleDevice is dereferenced without a null check.
                if (manikin.DeviceFirmwareType == DeviceFirmwareType.Little && manikin.FamilyType == ManikinFamilyType.Junior)
                {
                    var bleDevice = manikin.BleDevice;
                    var manikinVersion = bleDevice.FirmwareVersion ?? bleDevice.AdvertisedLittleInfo?.FirmwareVersion;

                    return manikinVersion > AppConstants.OutdatedLittleFirmwareVersion;
                }

                // Otherwise, Little or Resusci firmware is available unless the family is Anne;
                // any other firmware type yields false.
                return (manikin.DeviceFirmwareType == DeviceFirmwareType.Little &&
                        manikin.FamilyType != ManikinFamilyType.Anne) ||
                        (manikin.DeviceFirmwareType == DeviceFirmwareType.Resusci &&
                        manikin.FamilyType != ManikinFamilyType.Anne);
            }
        }
        public bool IsTwoRescuersEnabled
        {
            get
            {
                if (manikin == null)
                    return false;

                // Only manikins that are both on Little firmware and Junior fall through to the
                // force-update check; any other manikin always allows two rescuers.
                if (manikin.DeviceFirmwareType != DeviceFirmwareType.Little ||
                    manikin.FamilyType != ManikinFamilyType.Junior)
                {
                    return true;
                }

                // A Little Junior allows two rescuers only when its BLE device has no
                // force-updatable version.
                return !manikin.BleDevice.HasForceUpdatableVersion();
            }
        }

        #endregion

        #region Commands

        public MvxAsyncCommand ContinueCommand { get; }
        public MvxAsyncCommand ExitCommand { get; }
        public MvxAsyncCommand NavigatePreviousStateCommand { get; }

        #endregion

        #region Constructors

        public SessionConfigurationViewModel(IManikinsService manikinsService,
                                             IRuntimeValuesService runtimeValuesService)
        {
            this.manikinsService = manikinsService;
            this.runtimeValuesService = runtimeValuesService;

            // These assignments go through the setters, so notifications fire, and setup starts at
            // the Protocol step with CPR and a single rescuer.
            Protocol = ResuscitationProtocolType.CPR;
            Configuration = SessionConfiguration.Protocol;
            Guideline = DefaultGuidline;
            ChestCompressionTarget = ChestCompressionTargetType.SingleRescuer;

            ContinueCommand = new MvxAsyncCommand(OnContunieAsync);
            ExitCommand = new MvxAsyncCommand(OnExitAsync);
            NavigatePreviousStateCommand = new MvxAsyncCommand(OnNavigatePreviousStateCAsync);
        }

        #endregion

        #region Base

        public override Task Initialize()
        {
            // Only the first manikin for the runtime connection type is used, and any others are
            // ignored.
            manikin = manikinsService.GetConnectedManikins(runtimeValuesService.ConnectioneType).FirstOrDefault();

            return base.Initialize();
        }

        #endregion

        #region Subscription

        protected override void Subscribe()
        {
            // The null check keeps repeated Subscribe calls from registering the handler twice.
            if (updateDeviceStatusMessageToken == null)
                updateDeviceStatusMessageToken = Messenger.Subscribe<UpdateDeviceStatusMessage>(OnUpdateDeviceStatusMessage);

            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            if (updateDeviceStatusMessageToken != null)
            {
                // The token is unsubscribed, disposed and cleared, so a later Subscribe registers
                // again.
                Messenger.Unsubscribe<UpdateDeviceStatusMessage>(updateDeviceStatusMessageToken);
                updateDeviceStatusMessageToken.Dispose();

                updateDeviceStatusMessageToken = null;
            }

            base.Unsubscribe();
        }

        #endregion

        #region Actions

        private Task OnNavigatePreviousStateCAsync()
        {
            // Going back from Cycle or Guideline always returns to Protocol, not to the previous
            // step; going back from Protocol leaves the view.
            switch (Configuration)
            {
                case SessionConfiguration.Protocol:
                    return GoBack.ExecuteAsync(null);
                case SessionConfiguration.Cycle:
                    Configuration = SessionConfiguration.Protocol;
                    return Task.CompletedTask;
                case SessionConfiguration.Guideline:
                    Configuration = SessionConfiguration.Protocol;
                    return Task.CompletedTask;
                default:
                    return Task.CompletedTask;
            }
        }
        private Task OnContunieAsync()
        {
            // Worked paths: with Little Junior and CPR, Protocol goes to Cycle, then to training.
            // With Resusci, Protocol goes to Guideline, then to training. With Little Anne,
            // Protocol goes straight to training with Aha. With no manikin and CPR, Protocol goes
            // to Cycle, then Guideline, then training.
            switch (Configuration)
            {
                case SessionConfiguration.Protocol:
                    // Little Anne skips both Cycle and Guideline, and its guideline is forced to
                    // Aha before saving.
                    if (manikin?.DeviceFirmwareType == DeviceFirmwareType.Little)
                    {
                        if (manikin?.FamilyType == ManikinFamilyType.Anne)
                        {
                            Guideline = GuidelineType.Aha;
                            return NavigateToTraining();
                        }
                    }

                    // Resusci firmware skips Cycle even when the protocol is compressions only.
                    if (manikin?.DeviceFirmwareType == DeviceFirmwareType.Resusci)
                    {
                        Configuration = SessionConfiguration.Guideline;
                        return Task.CompletedTask;
                    }

                    // For non-Resusci manikins, a compressions-only protocol has no cycle choice,
                    // so it goes straight to training.
                    if (Protocol == ResuscitationProtocolType.Compressions)
                        return NavigateToTraining();

                    Configuration = SessionConfiguration.Cycle;
                    return Task.CompletedTask;
                case SessionConfiguration.Cycle:
                    if (manikin?.DeviceFirmwareType == DeviceFirmwareType.Little)
                    {
                        // Little Junior and Baby finish at Cycle and keep the current guideline
                        // without showing the Guideline step.
                        if (manikin?.FamilyType == ManikinFamilyType.Junior || manikin?.FamilyType == ManikinFamilyType.Baby)
                            return NavigateToTraining();
                    }

                    Configuration = SessionConfiguration.Guideline;
                    return Task.CompletedTask;
                case SessionConfiguration.Guideline:
                    return NavigateToTraining();
                default:
                    return Task.CompletedTask;
            }
        }
        private async Task OnExitAsync()
        {
            try
            {
                IsBusy = true;

                await manikinsService.DisconnectAllDevices();
            }
            finally
            {
                // Navigation runs in finally, so a failed disconnect still leaves the screen. The
                // disconnect exception then propagates, and if CloseToView throws, IsBusy stays
                // true.
                await NavigationService.CloseToView<WelcomeViewModel>();

                IsBusy = false;
            }
        }

        #region Utils

        private Task NavigateToTraining()
        {
            // Settings are written before navigating, so the training view reads the chosen
            // values.
            SettingService.Guideline = Guideline;
            SettingService.ChestCompressionTarget = ChestCompressionTarget;
            SettingService.HasPreVentilationTurnedOn = IsPreVentilationsEnabled;

            return NavigationService.NavigateAutoTrainingAsync(Protocol);
        }

        #endregion

        #region Messages

        private void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            // Only a disappearance of the captured manikin triggers GoBack. It is started without
            // awaiting because the messenger handler is synchronous.
            if (message.Device.State == DeviceState.Disappeared)
            {
                if (message.Device.Id == manikin?.Id)
                    GoBack.ExecuteAsync(null).Forget();
            }
        }

        #endregion

        #endregion
    }
}
