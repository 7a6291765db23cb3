/*
 * Implements the Android side of the app's phone-level actions: checking and requesting Bluetooth
 * and location runtime permissions, opening system settings screens, reading a device identifier,
 * choosing the unit system, and building firmware installers for devices. The permission methods
 * follow one pattern. They check the current status. They then either show the system prompt, or
 * open the app's settings page and re-check once the user comes back. OpenSettingIndent supplies
 * the "wait until the user returns" step by completing its task when the current activity regains
 * window focus. Static flags on ShouldShowRationalePermission are shared across calls and force a
 * direct request the first time each permission is asked for.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Net;
using Android.OS;
using AndroidX.Core.OS;
using Zalrevel.McuMgr.FirmwareInstaller;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts;
using MvvmCross.Platforms.Android;
using Plugin.CurrentActivity;
using SkillReporter.App.Droid.Infrastructure;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Permissions;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Dialogs;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Application = Android.App.Application;
using Permissions = Xamarin.Essentials.Permissions;

namespace SkillReporter.App.Droid.Services
{
    public class PhoneActionService: BasePhoneActionService
    {
        private readonly IDialogService dialogService;
        private readonly IMvxAndroidCurrentTopActivity mvxAndroidCurrentTopActivity;
        private readonly BlePermission blePermission;
        /// <summary>
        /// True on API 31 (S) and later, where Bluetooth scan/connect are runtime permissions.
        /// Earlier versions skip the Bluetooth permission flow entirely.
        /// </summary>
        private bool SupportBluetoothPermission => Build.VERSION.SdkInt >= BuildVersionCodes.S;
        /// <summary>
        /// True only on API 29 and 30 (Q through R). For example, API 30 gives true, while API 28
        /// and API 31 give false. On these versions the location flow also asks for background
        /// ("always") location.
        /// </summary>
        private bool RequireLocationAlways => Build.VERSION.SdkInt >= BuildVersionCodes.Q && Build.VERSION.SdkInt <= BuildVersionCodes.R;

        public PhoneActionService(IDialogService dialogService, IMvxAndroidCurrentTopActivity mvxAndroidCurrentTopActivity, BlePermission blePermission)
        {
            this.dialogService = dialogService;
            this.mvxAndroidCurrentTopActivity = mvxAndroidCurrentTopActivity;
            this.blePermission = blePermission;
        }

        /// <summary>
        /// If the adapter is off, it first tries to switch it on directly. Only when Enable()
        /// reports false does it fall back to the Bluetooth settings screen. Any exception,
        /// including a missing BluetoothManager, ends in a warning dialog asking the user to enable
        /// Bluetooth themselves.
        /// </summary>
        public override Task OpenBluetoothSettingsAsync()
        {
            try
            {
                var manager = Application.Context.GetSystemService(Context.BluetoothService) as BluetoothManager;
                if (!manager.Adapter.IsEnabled)
                {
                    var isTurnOn = manager.Adapter.Enable();
                    if (!isTurnOn)
                        return OpenSettingIndent(Android.Provider.Settings.ActionBluetoothSettings, false);
                }
            }
            catch(Exception)
            {
                return dialogService.ShowComfirmAsync("Warning", "Could you turn on bluetooth by your self.", Core.Presentation.Localization.Resources.Okay, AlertObjectViewType.Warning);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Passes true so the intent carries this app's package URI, which the application-details
        /// screen needs to know which app to show.
        /// </summary>
        public override Task OpenApplicationSettingsAsync()
        {
            return OpenSettingIndent(Android.Provider.Settings.ActionApplicationDetailsSettings, true);

        }

        /// <summary>
        /// Returns true at once below API 31 or when already granted. Otherwise it requests through
        /// the system prompt, or sends the user to app settings and reports the status after they
        /// return. promptInformation is not read here.
        /// </summary>
        public override async Task<bool> RequestBluetoothAccessAsync(bool promptInformation)
        {
            try
            {
                if (SupportBluetoothPermission)
                {
                    var canRequestPermission = await blePermission.CheckStatusAsync() != PermissionStatus.Granted;
                    if (!canRequestPermission)
                        return true;

                    // Android reports no rationale both before the first request and after a
                    // permanent denial. The shared one-shot flag below makes the first attempt a
                    // real request, so only later refusals route to settings.
                    var shouldRationale = blePermission.ShouldShowRationale();
                    
                    if(ShouldShowRationalePermission.InitalShouldShowRationaleBluetoothScanConnect)
                    {
                        shouldRationale = true;
                        ShouldShowRationalePermission.InitalShouldShowRationaleBluetoothScanConnect = false;
                    }

                    if (shouldRationale)
                    {
                        var result = await blePermission.RequestAsync();
                        return result == PermissionStatus.Granted;
                    }

                    // The system prompt will not appear again, so the user must grant it manually.
                    // The awaited task completes when the activity regains focus, then the status
                    // is read again.
                    await OpenApplicationSettingsAsync();
                    var status = await blePermission.CheckStatusAsync();
                    return status == PermissionStatus.Granted;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }
        /// <summary>
        /// Below API 31 this always answers true. From API 31 on, the answer is whether the
        /// Bluetooth permission group is granted.
        /// </summary>
        public override async Task<bool> HaveBluetoothAccessAsync()
        {
            try
            {
                var permissionStatus = await blePermission.CheckStatusAsync();

                if (SupportBluetoothPermission)
                {
                    var hasBluetoothPermission = await blePermission.CheckStatusAsync() == PermissionStatus.Granted;
                    return hasBluetoothPermission;
                }
                else
                    return true;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Access means when-in-use location is granted. On API 29–30 it also requires the always
        /// permission. Any status other than Granted, such as Denied or Unknown, yields false.
        /// </summary>
        public override async Task<bool> HaveLocationAccessAsync()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<LocationWhenInUse>();
                return status switch
                {
                    PermissionStatus.Granted => RequireLocationAlways ? (await Permissions.CheckStatusAsync<LocationAlways>() == PermissionStatus.Granted) : true,
                    _ => false
                };
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }

        }

        /// <summary>
        /// Handles when-in-use first, then on API 29–30 continues into the always-location flow.
        /// promptInformation only decides whether an explanatory dialog precedes the trip to
        /// settings. A refused system prompt returns false without opening settings.
        /// </summary>
        public override async Task<bool> RequestLocationAccessAsync(bool promptInformation)
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    var shouldRationale = Permissions.ShouldShowRationale<LocationWhenInUse>();
                    if(ShouldShowRationalePermission.InitalShouldShowRationaleLocationInUse)
                    {
                        shouldRationale = true;
                        ShouldShowRationalePermission.InitalShouldShowRationaleLocationInUse = false;
                    }
                    if (shouldRationale)
                    {
                        var requestStatus = await Permissions.RequestAsync<LocationWhenInUse>();
                        if (requestStatus != PermissionStatus.Granted)
                            return false;
                    }
                    else
                    {
                        if (promptInformation)
                            await dialogService.ShowComfirmAsync(Core.Presentation.Localization.Resources.LocationPermissionPopup_Title, RequireLocationAlways ? Core.Presentation.Localization.Resources.LocationAlwaysPermissionPopup_Message_Mask : Core.Presentation.Localization.Resources.LocationPermissionPopup_Message_Mask, Core.Presentation.Localization.Resources.Okay, AlertObjectViewType.None);

                        await OpenApplicationSettingsAsync();
                        // Re-checks through HaveLocationAccessAsync, so on API 29–30 the result is
                        // false unless background location was also granted in settings.
                        return await HaveLocationAccessAsync();
                    }
                }

                return RequireLocationAlways ? await RequestLocationAlwaysPermissionAsync(promptInformation) : true;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Reports whether location services are switched on at system level, which is separate
        /// from the app's permission.
        /// </summary>
        public override bool IsLocationAvailable()
        {
            // Tablets on API 31+ without a GPS feature are treated as available without asking
            // LocationManager.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet
                && Build.VERSION.SdkInt >= BuildVersionCodes.S 
                && !Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureLocationGps)
                )
            {
                // Skip Tablet with Android version >= 12 and doesn't have Location Gps Feature
                return true;
            }
            var locationManager = Application.Context.GetSystemService(Context.LocationService) as LocationManager;
            return locationManager.IsLocationEnabled;
        }

        public override Task OpenLocationSettingsAsync()
        {
            return OpenSettingIndent(Android.Provider.Settings.ActionLocationSourceSettings, false);
        }

        /// <summary>
        /// When Build.Serial is blank, "unknown" or "0", returns the secure Android ID from
        /// settings. For any other serial value it returns null.
        /// </summary>
        public override string GetDeviceId()
        {
            // DOCS:
            //      - https://docs.microsoft.com/en-us/xamarin/android/app-fundamentals/device-compatibility?tabs=windows#android-ids

            var androidId = Build.Serial;
            if(string.IsNullOrWhiteSpace(androidId) || androidId == "unknown" || androidId == "0")
            {
                var context = Android.App.Application.Context;
                return Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId); //if it's android device
            }
            return null;
        }

        /// <summary>
        /// Creates a new installer on every call, bound to the device's underlying Android
        /// BluetoothDevice.
        /// </summary>
        public override IFirmwareInstaller GetFirmwareInstaller(ZalrevelDevice device)
        {
            return new FirmwareInstaller(bluetoothDevice: device.BleDevice.BluetoothDevice);
        }

        /// <summary>
        /// Starts the settings intent from the application context, which requires the NewTask
        /// flag. The returned task lets callers await the user's return when the activity supports
        /// focus events.
        /// </summary>
        private Task OpenSettingIndent(string intentName, bool setData)
        {
            var intent = new Intent(intentName);
            intent.AddFlags(ActivityFlags.NewTask);
            if (setData)
            {
                var settingsUri = Android.Net.Uri.FromParts("package", Application.Context.PackageName, null);
                intent.SetData(settingsUri);
            }

            // The activity is looked up at call time, so the focus wait only applies to an
            // activity implementing IActivityAction. Otherwise the task completes immediately
            // after launching settings.
            var currentActivity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

            if (currentActivity is IActivityAction activityAction)
            {
                var taskCompletionSource = new TaskCompletionSource<bool>();

                // Ignores focus-loss events, for example when settings opens. On the first focus
                // gain it unsubscribes before completing, so SetResult runs only once for this
                // source.
                void handle(object sender, bool hasFocus)
                {
                    if (hasFocus)
                    {
                        activityAction.WindowsFocusChanged -= handle;
                        taskCompletionSource.SetResult(hasFocus);
                    }
                }

                // Subscribing before StartActivity ensures the focus change caused by returning
                // from settings cannot be missed.
                activityAction.WindowsFocusChanged += handle;
                Application.Context.StartActivity(intent);
                return taskCompletionSource.Task;
            }
            else
            {
                Application.Context.StartActivity(intent);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Mirrors the when-in-use flow for background location. When promptInformation is true,
        /// the explanatory dialog is shown before either the system prompt or the settings page.
        /// </summary>
        private async Task<bool> RequestLocationAlwaysPermissionAsync(bool promptInformation)
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<LocationAlways>();
                if (status == PermissionStatus.Granted)
                    return true;

                if (promptInformation)
                   await dialogService.ShowComfirmAsync(Core.Presentation.Localization.Resources.LocationPermissionPopup_Title, RequireLocationAlways ? Core.Presentation.Localization.Resources.LocationAlwaysPermissionPopup_Message_Mask : Core.Presentation.Localization.Resources.LocationPermissionPopup_Message_Mask, Core.Presentation.Localization.Resources.Okay, AlertObjectViewType.None);

                var shouldRationale = Permissions.ShouldShowRationale<LocationAlways>();
                // A separate one-shot flag forces the first always-location attempt to be a direct
                // system request, independent of the Bluetooth and when-in-use flags.
                if(ShouldShowRationalePermission.InitalShouldShowRationaleLocationAlways)
                {
                    shouldRationale = true;
                    ShouldShowRationalePermission.InitalShouldShowRationaleLocationAlways = false;
                }

                if (shouldRationale)
                {
                    var requestStatus = await Permissions.RequestAsync<LocationAlways>();
                    return requestStatus == PermissionStatus.Granted;
                }
                else
                {
                    await OpenApplicationSettingsAsync();
                    var status1 = await Permissions.CheckStatusAsync<LocationAlways>();
                    return status1 == PermissionStatus.Granted;
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Returns false only when the language of the first system locale appears in
        /// AppConstants.InchesCultureCodes. If system resources are unavailable, it defaults to
        /// metric. For example, a system locale whose language is in that list yields false, and
        /// any other language yields true.
        /// </summary>
        public override bool IsMetricUnit()
        {
            var inchesCultureCodes = AppConstants.InchesCultureCodes;
            return global::Android.Content.Res.Resources.System == null
                || !inchesCultureCodes.Contains(ConfigurationCompat.GetLocales(global::Android.Content.Res.Resources.System.Configuration).Get(0).Language);
        }
    }
}
