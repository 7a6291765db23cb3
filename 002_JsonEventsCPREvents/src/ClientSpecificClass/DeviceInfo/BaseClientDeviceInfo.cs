/*
 * Shared base for device information. Maker, model, screen size, OS version and OS name come from
 * Xamarin.Essentials, while the device id and CPU architecture are left abstract for a platform
 * subclass to supply. Every method reads live values on each call rather than storing them.
 */
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;
using Xamarin.Essentials;

namespace JsonEvents.CPREvents.ClientSpecificClass.DeviceInfo
{
    public abstract class BaseClientDeviceInfo : IClientDeviceInformation
    {
        public abstract string GetMobileDeviceId();

        public virtual string GetMobileDeviceMaker()
        {
            return Xamarin.Essentials.DeviceInfo.Manufacturer;
        }

        public virtual string GetMobileDeviceModel()
        {
            return Xamarin.Essentials.DeviceInfo.Model;
        }
        public virtual string GetMobileDeviceScreenSize()
        {
            var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            // Width and height of the main display are joined by " , ", so 1080 and 2340 give
            // "1080 , 2340".
            return $@"{displayInfo.Width} , {displayInfo.Height}";
        }

        public abstract string GetMobileDeviceArchitecture();

        public virtual string GetMobileDeviceOsVersion()
        {
            return Xamarin.Essentials.DeviceInfo.VersionString;
        }

        public virtual string GetMobileDeviceOS()
        {
            return Xamarin.Essentials.DeviceInfo.Platform.ToString();
        }
    }
}
