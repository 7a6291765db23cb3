/*
 * Factory that returns a new Android ClientDeviceInformation on each call, exposed only through
 * IClientDeviceInformation.
 */
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;

namespace JsonEvents.CPREvents.ClientSpecificClass.DeviceInfo
{
    public static class ClientDeviceInfoService
    {
        public static IClientDeviceInformation Create()
        {
            return new ClientDeviceInformation();
        }
    }
}
