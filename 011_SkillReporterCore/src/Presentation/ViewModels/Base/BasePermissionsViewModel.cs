/*
 * Tracks four flags for screens that need Bluetooth and location (Bluetooth on, Bluetooth
 * permission, location services on, location permission) and combines them into IsBleProperAccess
 * for binding. The flags are updated from the phone action service's Bluetooth event, from
 * LocationStateMessage messages, and by RefreshLocationAndBluetoothStatus, which the settings and
 * permission commands start after their service call ends. Subscribe and Unsubscribe attach and
 * detach those sources, and each setter calls a virtual hook so derived screens can react.
 */
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    ///<inheritdoc cref="BaseViewModel"/>
    public abstract class BasePermissionsViewModel : BaseViewModel
    {
        #region Fields

        private bool isBluetoothEnabled;
        private bool isBluetoothAccess;
        private bool isLocationAvailable;
        private bool isLocationAccess;

        /// <summary>
        /// Kept so Unsubscribe can remove the LocationStateMessage subscription; null means not
        /// subscribed.
        /// </summary>
        private MvxSubscriptionToken locationStateMessageToken;

        #endregion

        #region properties

        public string LocationPermissionMessage
        {
            get
            {
                // Picks the location-always wording only on Android versions from 10.0 up to and
                // including 11.0; any other platform or version gets the general message.
                if (Device.RuntimePlatform == Device.Android
                    && DeviceInfo.Version >= System.Version.Parse("10.0")
                    && DeviceInfo.Version <= System.Version.Parse("11.0"))
                    return Resources.LocationAlwaysPermissionPopup_Message_Mask;
                else
                    return Resources.LocationPermissionPopup_Message_Mask;
            }
        }

        public bool IsBluetoothEnabled
        {
            get => isBluetoothEnabled;
            set
            {
                // Each flag setter returns early on an unchanged value, so IsBleProperAccess is
                // re-raised and the hook called only on a real change.
                if (isBluetoothEnabled == value)
                    return;

                SetProperty(ref isBluetoothEnabled, value);
                RaisePropertyChanged(() => IsBleProperAccess);
                IsBluetoothEnabledChange(value);
            }
        }
        public bool IsBluetoothAccess
        {
            get => isBluetoothAccess;
            set
            {
                if (isBluetoothAccess == value)
                    return;

                SetProperty(ref isBluetoothAccess, value);
                RaisePropertyChanged(() => IsBleProperAccess);
                IsBluetoothAccessChange(value);
            }
        }
        public bool IsLocationAvailable
        {
            get => isLocationAvailable;
            set
            {
                if (isLocationAvailable == value)
                    return;

                SetProperty(ref isLocationAvailable, value);
                RaisePropertyChanged(() => IsBleProperAccess);
                IsLocationAvailableChange(value);
            }
        }
        public bool IsLocationAccess
        {
            get => isLocationAccess;
            set
            {
                if (isLocationAccess == value)
                    return;

                // Here the dependent notification and hook also wait on SetProperty reporting a
                // change.
                if (SetProperty(ref isLocationAccess, value))
                {
                    RaisePropertyChanged(() => IsBleProperAccess);
                    IsLocationAccessChange(value);
                }
            }
        }
        /// <summary>
        /// True only when all four flags hold; Bluetooth on and allowed with location permission
        /// granted but location services off gives false.
        /// </summary>
        public bool IsBleProperAccess => IsLocationAccess && IsLocationAvailable && IsBluetoothAccess && IsBluetoothEnabled;

        public MvxAsyncCommand OpenBluetoothSettingCommand { get; }
        public MvxAsyncCommand OpenLocationSettingCommand { get; }
        public MvxAsyncCommand RequestLocationPermissionCommand { get; }
        public MvxAsyncCommand RequestBluetoothPermissionCommand { get; }
        #endregion

        protected IPhoneActionService PhoneActionService { get; }
        protected IMvxMessenger MvxMessenger { get; }

        ///<inheritdoc cref="BaseViewModel"/>
        public BasePermissionsViewModel(IMvxMessenger mvxMessenger,
                                        IPhoneActionService phoneActionService)
        {
            PhoneActionService = phoneActionService;
            MvxMessenger = mvxMessenger;

            //We dont show warning msg until status check
            IsBluetoothEnabled = true;
            // These setters already call overridden change hooks with true while this base
            // constructor runs, before a derived constructor body.
            IsBluetoothAccess = true;
            IsLocationAvailable = true;
            // Writes the field directly, so unlike the lines above no notification or
            // IsLocationAccessChange call happens for it.
            isLocationAccess = true;
            OpenBluetoothSettingCommand = new MvxAsyncCommand(OnOpenBluetoothSettingAsync);
            OpenLocationSettingCommand = new MvxAsyncCommand(OpenLocationSettingAsync);
            RequestLocationPermissionCommand = new MvxAsyncCommand(RequestLocationPermissionAsync);
            RequestBluetoothPermissionCommand = new MvxAsyncCommand(RequestBluetoothPermissionAsync);
        }

        protected override void Subscribe()
        {
            // Bluetooth changes arrive as a service event, location availability as a messenger
            // message.
            PhoneActionService.BluetoothStateChanged += OnBluetoothStateChanged;
            locationStateMessageToken = MvxMessenger.Subscribe<LocationStateMessage>(OnLocationStateMessage);
            base.Subscribe();
        }

        ///<inheritdoc cref="BaseViewModel"/>
        protected override void Unsubscribe()
        {
            // The null check lets Unsubscribe run twice, or before Subscribe, without touching a
            // missing token.
            if (locationStateMessageToken != null)
            {
                MvxMessenger.Unsubscribe<LocationStateMessage>(locationStateMessageToken);
                locationStateMessageToken.Dispose();
                locationStateMessageToken = null;
            }
            PhoneActionService.BluetoothStateChanged -= OnBluetoothStateChanged;
            base.Unsubscribe();
        }

        protected virtual void OnBluetoothStateChanged(object sender, BluetoothStateEventArgs e)
        {
            IsBluetoothEnabled = e.IsTurnOn;

            // Only a switch to on triggers a re-check; turning off just applies the event value.
            if (IsBluetoothEnabled)
            {
                // Runs on the main thread, where bound properties change; the awaited service
                // result replaces the enabled value taken from the event.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    IsLocationAvailable = PhoneActionService.IsLocationAvailable();
                    IsBluetoothEnabled = await PhoneActionService.GetBluetoothIsEnabledAsync();
                });
            }
        }

        protected virtual void OnLocationStateMessage(LocationStateMessage message)
        {
            IsLocationAvailable = message.IsLocationAvailable;
        }

        /// <summary>
        /// Starts the settings call without waiting and completes at once, so the command is not
        /// held busy; the status refresh runs once the service task ends, whether it succeeded or
        /// not.
        /// </summary>
        private Task OnOpenBluetoothSettingAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Click, "Bluetooth Setting Button");
            PhoneActionService
                .OpenBluetoothSettingsAsync()
                .ContinueWith(result => RefreshLocationAndBluetoothStatus())
                .Forget();
            return Task.CompletedTask;
        }

        private Task OpenLocationSettingAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Click, "Location Setting Button");
            PhoneActionService
               .OpenLocationSettingsAsync()
               .ContinueWith(result => RefreshLocationAndBluetoothStatus())
               .Forget();
            // Unlike the other commands, this one also refreshes immediately and returns that
            // first refresh; a second refresh follows when the settings call ends.
            return RefreshLocationAndBluetoothStatus();
        }

        private Task RequestLocationPermissionAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Click, "Allow Location Button");
            // The request's own return value is not used; the follow-up refresh reads the
            // permission again from the service.
            PhoneActionService
                .RequestLocationAccessAsync(false)
                .ContinueWith(result => RefreshLocationAndBluetoothStatus())
                .Forget();
            return Task.CompletedTask;
        }

        private Task RequestBluetoothPermissionAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Click, "Allow Bluetooth permission Button");
            PhoneActionService
                .RequestBluetoothAccessAsync(false)
                .ContinueWith(result => RefreshLocationAndBluetoothStatus())
                .Forget();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empty hooks called after the matching flag changes; derived screens override them to
        /// react.
        /// </summary>
        protected virtual void IsBluetoothEnabledChange(bool value)
        {
        }

        protected virtual void IsBluetoothAccessChange(bool value)
        {
        }

        protected virtual void IsLocationAvailableChange(bool value)
        {
        }

        protected virtual void IsLocationAccessChange(bool value)
        {
        }

        #region Private Methods
        /// <summary>
        /// Reads location permission and availability, then Bluetooth permission and enabled state,
        /// through the setters so each change notifies; with requestMissingPermission true it then
        /// asks for what is still missing.
        /// </summary>
        protected async Task RefreshLocationAndBluetoothStatus(bool requestMissingPermission = false)
        {
            IsLocationAccess = await PhoneActionService.HaveLocationAccessAsync();
            IsLocationAvailable = PhoneActionService.IsLocationAvailable();

            IsBluetoothAccess = await PhoneActionService.HaveBluetoothAccessAsync();
            IsBluetoothEnabled = await PhoneActionService.GetBluetoothIsEnabledAsync();

            if (requestMissingPermission)
            {
                await RequestAccessAsync();
            }
        }

        /// <summary>
        /// Asks for Bluetooth permission first and for location permission only once Bluetooth is
        /// allowed; if Bluetooth is refused, location is never requested. Results go through the
        /// setters, so IsBleProperAccess updates.
        /// </summary>
        protected async Task RequestAccessAsync()
        {
            if (!IsBluetoothAccess)
            {
                IsBluetoothAccess = await PhoneActionService.RequestBluetoothAccessAsync(true);
            }
            if (IsBluetoothAccess)
            {
                if (!IsLocationAccess)
                {
                    IsLocationAccess = await PhoneActionService.RequestLocationAccessAsync(true);
                }
            }
        }
        #endregion
    }
}
