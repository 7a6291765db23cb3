/*
 * Builds a JSON record of the host device: its maker, model, screen size, architecture, OS version
 * and OS. Each value is read once, at construction, from the provider returned by
 * ClientDeviceInfoService.Create().
 */
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;
using JsonEvents.CPREvents.ClientSpecificClass.DeviceInfo;
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class ClientDeviceInfo
    {
        /// <summary>
        /// Each instance asks the service for its own provider when it is created.
        /// </summary>
        readonly IClientDeviceInformation _clientDeviceInformation = ClientDeviceInfoService.Create();

        /// <summary>
        /// Json.NET also runs this constructor when deserializing, so the device is queried first
        /// and JSON values then overwrite the properties.
        /// </summary>
        public ClientDeviceInfo()
        {
            Maker = _clientDeviceInformation.GetMobileDeviceMaker();
            Model = _clientDeviceInformation.GetMobileDeviceModel();
            ScreenSize = _clientDeviceInformation.GetMobileDeviceScreenSize();
            OsArchitecture = _clientDeviceInformation.GetMobileDeviceArchitecture();
            OsVersion = _clientDeviceInformation.GetMobileDeviceOsVersion();
            OS = _clientDeviceInformation.GetMobileDeviceOS();
        }

        [JsonProperty("maker")]
        public string Maker { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("screen_size")]
        public string ScreenSize { get; set; }

        [JsonProperty("os_architecture")]
        public string OsArchitecture { get; set; }

        [JsonProperty("os_version")]
        public string OsVersion { get; set; }

        [JsonProperty("os")]
        public string OS { get; set; }
    }
}
