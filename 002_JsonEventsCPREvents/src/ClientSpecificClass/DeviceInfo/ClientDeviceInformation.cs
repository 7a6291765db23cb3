/*
 * Android subclass that fills the two abstract members. The device id is the Android ID from
 * secure settings, read through the application context's content resolver, and the architecture
 * is the CPU ABI reported by Build.
 */
using Android.App;
using Android.OS;
using Android.Provider;

namespace JsonEvents.CPREvents.ClientSpecificClass.DeviceInfo
{
    public class ClientDeviceInformation : BaseClientDeviceInfo
    {
        public override string GetMobileDeviceId()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public override string GetMobileDeviceArchitecture()
        {
            return Build.CpuAbi;
        }
    }
}
