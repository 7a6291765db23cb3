/*
 * Contract for reading the host mobile device's id, maker, model, screen size, CPU architecture,
 * OS name and OS version, each as a string.
 */
namespace JsonEvents.CPREvents.ClientSpecificClass.Abstractions
{
    public interface IClientDeviceInformation
    {
        string GetMobileDeviceId();
        string GetMobileDeviceMaker();
        string GetMobileDeviceModel();
        string GetMobileDeviceScreenSize();
        string GetMobileDeviceArchitecture();
        string GetMobileDeviceOsVersion();
        string GetMobileDeviceOS();
    }
}
