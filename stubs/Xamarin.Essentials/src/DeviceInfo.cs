// Stand-in for Xamarin.Essentials.DeviceInfo and DeviceDisplay: the simulated phone is an Android phone.
namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public override string ToString() => _name ?? "";
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a._name == b._name;
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => a._name != b._name;
        public override bool Equals(object obj) => obj is DevicePlatform p && p == this;
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
    }

    public static class DeviceInfo
    {
        public static string Manufacturer { get; set; } = "Google";
        public static string Model { get; set; } = "Pixel 7";
        public static string VersionString { get; set; } = "13";
        public static DevicePlatform Platform => DevicePlatform.Android;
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
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2400, 2.625);
    }
}
