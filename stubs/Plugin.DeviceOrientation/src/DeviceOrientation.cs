// Stand-in for Plugin.DeviceOrientation: the orientation of the simulated phone's screen. The host
// turns the phone; the app can lock the screen to one orientation. The display follows the screen.
using System;
using Plugin.DeviceOrientation.Abstractions;
using Xamarin.Essentials;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait,
        LandscapeFlipped,
        PortraitFlipped,
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public DeviceOrientations Orientation { get; set; }
    }

    public interface IDeviceOrientation
    {
        DeviceOrientations CurrentOrientation { get; }
        void LockOrientation(DeviceOrientations orientation);
        void UnlockOrientation();
        event EventHandler<OrientationChangedEventArgs> OrientationChanged;
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current { get; } = new DeviceOrientationImplementation();
    }

    public class DeviceOrientationImplementation : IDeviceOrientation
    {
        DeviceOrientations _held = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape
            ? DeviceOrientations.Landscape : DeviceOrientations.Portrait;
        DeviceOrientations? _locked;

        public DeviceOrientations CurrentOrientation => _locked ?? _held;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        public void LockOrientation(DeviceOrientations orientation) => Change(() => _locked = orientation);

        public void UnlockOrientation() => Change(() => _locked = null);

        /// <summary>The host turns the phone.</summary>
        public void Rotate(DeviceOrientations orientation) => Change(() => _held = orientation);

        void Change(Action change)
        {
            var before = CurrentOrientation;
            change();
            var now = CurrentOrientation;
            if (now == before) return;
            var display = DeviceDisplay.MainDisplayInfo;
            var landscape = now == DeviceOrientations.Landscape || now == DeviceOrientations.LandscapeFlipped;
            if (landscape != (display.Orientation == DisplayOrientation.Landscape))
                DeviceDisplay.MainDisplayInfo = new DisplayInfo(display.Height, display.Width, display.Density);
            Console.WriteLine($"[Orientation] {now}");
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs { Orientation = now });
        }
    }
}
