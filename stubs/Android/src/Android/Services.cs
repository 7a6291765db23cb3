// Stand-in for Mono.Android's system services and settings as the app's head calls them: the
// Bluetooth and location managers, the package manager, build values, settings actions and
// activities started by intent (Settings screens: the phone prints them and the user comes back).
using System;
using Android.Simulation;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }

    public partial class Context
    {
        public const string BluetoothService = "bluetooth";
        public const string LocationService = "location";

        public string PackageName => Phone.PackageName;

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            BluetoothService => new Android.Bluetooth.BluetoothManager(),
            LocationService => new Android.Locations.LocationManager(),
            _ => null,
        };

        /// <summary>Another screen (a Settings page) comes up; the phone prints it, and the user comes straight back to the app.</summary>
        public void StartActivity(Intent intent)
        {
            Console.WriteLine($"[phone] opens {intent.Action}{(intent.Data == null ? "" : " " + intent.Data)}; the user comes back");
            var activity = Android.App.Activity.Foreground;
            if (activity == null) return;
            activity.OnWindowFocusChanged(false);
            Android.App.Application.SynchronizationContext?.Post(_ => activity.OnWindowFocusChanged(true), null);
        }
    }

    public partial class Intent
    {
        public ActivityFlags Flags { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
    }
}

namespace Android.Content.PM
{
    public class PackageManager
    {
        public const string FeatureLocationGps = "android.hardware.location.gps";

        /// <summary>
        /// Only GPS is reported present here, whatever the phone.
        /// </summary>
        public bool HasSystemFeature(string name) => name == FeatureLocationGps;
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string scheme;
        private readonly string ssp;
        private readonly string fragment;

        private Uri(string scheme, string ssp, string fragment)
        {
            this.scheme = scheme;
            this.ssp = ssp;
            this.fragment = fragment;
        }

        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme, ssp, fragment);

        public static Uri Parse(string uri)
        {
            // Without ':' this throws here; Android's Uri.parse does not.
            var colon = uri.IndexOf(':');
            var hash = uri.IndexOf('#');
            return new Uri(uri.Substring(0, colon), hash < 0 ? uri.Substring(colon + 1) : uri.Substring(colon + 1, hash - colon - 1), hash < 0 ? null : uri.Substring(hash + 1));
        }

        /// <summary>The path of a hierarchical URI ("//authority/path"), else null.</summary>
        public string Path => ssp.StartsWith("//") ? (ssp.IndexOf('/', 2) is var slash && slash >= 0 ? System.Uri.UnescapeDataString(ssp.Substring(slash)) : "") : null;

        public override string ToString() => scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment);
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed partial class BluetoothAdapter
    {
        /// <summary>Switches Bluetooth on; from Android 13 apps may not, and get false.</summary>
        public bool Enable()
        {
            // Decided by the phone's version here; Android decides by the app's target SDK, and
            // turns the radio on later rather than at once.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu) return false;
            Radio.IsOn = true;
            return true;
        }
    }
}

namespace Android.Locations
{
    public sealed class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string ProvidersChangedAction = "android.location.PROVIDERS_CHANGED";

        public bool IsLocationEnabled => Phone.IsLocationOn;

        /// <summary>
        /// The provider is ignored: all providers follow the location switch.
        /// </summary>
        public bool IsProviderEnabled(string provider) => Phone.IsLocationOn;
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static partial class Build
    {
        /// <summary>Not readable by apps since Android 10.</summary>
        public static string Serial => "unknown";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.SdkInt;
        }
    }
}

namespace Android.Provider
{
    public static partial class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
