// Stand-in: the simulated Android phone that the Mono.Android stand-in answers from.
// The host (stubs/AndroidHost) sets it up; tests may set its values too.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Android
{
    public static class Phone
    {
        /// <summary>Settings.Secure.ANDROID_ID of this phone: stable for one machine and user.</summary>
        public static string AndroidId { get; set; } =
            (Environment.MachineName + Environment.UserName).Aggregate(17u, (hash, c) => hash * 31u + c).ToString("x8") + "a0d1c2b3";

        /// <summary>The ABI Android reports for the processor this runs on.</summary>
        public static string CpuAbi { get; set; } = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.Arm64 => "arm64-v8a",
            Architecture.Arm => "armeabi-v7a",
            Architecture.X86 => "x86",
            _ => "x86_64",
        };

        /// <summary>The display's density (pixels per dp).</summary>
        public static double Density { get; set; } = 2.625;

        /// <summary>Build.VERSION.SDK_INT: Android 13.</summary>
        public static int SdkInt { get; set; } = 33;

        /// <summary>The package name of the app the phone runs.</summary>
        public static string PackageName { get; set; } = "com.skillreporter.app";

        private static bool isLocationOn = true;

        /// <summary>The location setting; switching it tells apps with the providers-changed broadcast.</summary>
        public static bool IsLocationOn
        {
            get => isLocationOn;
            set
            {
                if (isLocationOn == value) return;
                isLocationOn = value;
                Simulation.Radio.Broadcast(new Android.Content.Intent(Android.Locations.LocationManager.ProvidersChangedAction));
            }
        }

        /// <summary>Build.MODEL of this phone.</summary>
        public static string Model { get; set; } = "sdk_gphone64";

        /// <summary>Whether the user granted the app a runtime permission (by its Android name); the Xamarin.Essentials
        /// stand-in answers from the host's permission table.</summary>
        public static Func<string, bool> IsGranted { get; set; } = permission => true;

        /// <summary>The phone's system locale; by default the host's culture.</summary>
        public static CultureInfo Locale { get; set; } = CultureInfo.CurrentCulture.Name.Length == 0
            ? new CultureInfo("en-US") : CultureInfo.CurrentCulture;
    }
}
