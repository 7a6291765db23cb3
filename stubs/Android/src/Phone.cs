// Stand-in: the simulated Android phone that the Mono.Android stand-in answers from.
// The host (stubs/AndroidHost) sets it up; tests may set its values too.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Android
{
    public static class Phone
    {
        /// <summary>Settings.Secure.ANDROID_ID of this phone: stable for one machine and user.</summary>
        public static string AndroidId { get; set; } =
            ((uint)(Environment.MachineName + Environment.UserName).GetHashCode()).ToString("x8") + "a0d1c2b3";

        /// <summary>The ABI Android reports for the processor this runs on.</summary>
        public static string CpuAbi { get; set; } = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.Arm64 => "arm64-v8a",
            Architecture.Arm => "armeabi-v7a",
            Architecture.X86 => "x86",
            _ => "x86_64",
        };

        /// <summary>Build.MODEL of this phone.</summary>
        public static string Model { get; set; } = "sdk_gphone64";

        /// <summary>The phone's system locale; by default the host's culture.</summary>
        public static CultureInfo Locale { get; set; } = CultureInfo.CurrentCulture.Name.Length == 0
            ? new CultureInfo("en-US") : CultureInfo.CurrentCulture;
    }
}
