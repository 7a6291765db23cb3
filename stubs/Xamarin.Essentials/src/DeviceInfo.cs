// Stand-in for Xamarin.Essentials.DeviceInfo and DeviceDisplay: the simulated phone is an Android phone.
using System;

namespace Xamarin.Essentials
{
    public readonly record struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public override string ToString() => _name ?? "";
    }

    public readonly record struct DeviceIdiom
    {
        readonly string _name;
        DeviceIdiom(string name) { _name = name; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Desktop { get; } = new DeviceIdiom("Desktop");
        public override string ToString() => _name ?? "";
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual,
    }

    public static class DeviceInfo
    {
        public static string Manufacturer { get; set; } = "Google";
        public static string Model { get; set; } = "Pixel 7";
        public static string VersionString { get; set; } = "13";
        public static Version Version => Version.TryParse(VersionString.Contains('.') ? VersionString : VersionString + ".0", out var v) ? v : new Version(0, 0);
        public static string Name { get; set; } = Model;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Phone;
        public static DeviceType DeviceType { get; set; } = DeviceType.Physical;
    }

    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape,
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width; Height = height; Density = density;
        }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation => Width > Height ? DisplayOrientation.Landscape : DisplayOrientation.Portrait;
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2400, 2.625);

        static bool _keepScreenOn;
        public static bool KeepScreenOn
        {
            get => _keepScreenOn;
            set
            {
                if (_keepScreenOn != value) Console.WriteLine($"[Display] keep screen on: {value}");
                _keepScreenOn = value;
            }
        }
    }
}
