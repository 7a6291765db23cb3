/*
 * Central device service: it scans over BLE or USB, connects, reconnects and disconnects devices,
 * and reads battery, lifetime, technical info, serial number and device info. Most queries take a
 * ConnectionDeviceType and list the devices in one state for that transport. DevicesExtraData is
 * an MvxObservableCollection, so views can observe changes to it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JsonEvents.CPREvents.DataModel;
using MvvmCross.ViewModels;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Devices.Aed;

namespace SkillReporter.Core.Services.Manikins
{
    public interface IManikinsService
    {
        MvxObservableCollection<DeviceModel> DevicesExtraData { get; }

        /// <summary>
        /// Returns a DeviceState, letting callers tell Connected apart from Failed or
        /// NeedAuthorization.
        /// </summary>
        Task<DeviceState> ConnectDeviceAsync(ZalrevelDevice device);

        Task ReconnectManikinAsync(ZalrevelDevice device);

        /// <summary>
        /// isDisconnectedByUser defaults to true; callers pass false for other disconnects.
        /// </summary>
        Task DisconnectDeviceAsync(ZalrevelDevice device, bool isDisconnectedByUser = true);

        Task StartSearchingDevicesAsync(ConnectionDeviceType connectionType);

        Task StopSearchingDevicesAsync(ConnectionDeviceType connectionType);

        /// <summary>
        /// Despite the Async suffix, this returns an IEnumerable directly, not a Task.
        /// </summary>
        IEnumerable<ZalrevelDevice> UpdateNewDevicesAsync(ConnectionDeviceType connectionType);

        Task<DeviceBatteryState> GetBatteryStateAsync(ZalrevelDevice device);

        Task<ManikinLifeTimeData> GetManikinLifeTimeData(ZalrevelDevice device);

        /// <summary>
        /// Session ids are kept per manikin: this reads the current one and the next method
        /// generates a new one.
        /// </summary>
        string GetCurrentSessionId(ManikinDevice manikin);

		string GenerateNewSessionId(ManikinDevice manikin);

		bool IsRunning(ConnectionDeviceType connectionType);

        Task<string> GetManikinTechInfo(ZalrevelDevice device);

        void SetDFUScannerMode(bool isInDFU);

        Task ChangeSoundAsync(ConnectionDeviceType connectionType, bool isSoundTurnedOn);

        Task DisconnectAllDevices();

        /// <summary>
        /// Connected, connecting, waiting and disconnecting devices are listed per transport as
        /// ZalrevelDevice, and the manikin variants narrow the list to manikins.
        /// </summary>
        IEnumerable<ZalrevelDevice> GetConnectedDevices(ConnectionDeviceType connectionType);

        IEnumerable<ManikinDevice> GetConnectedManikins(ConnectionDeviceType connectionType);

        IEnumerable<ZalrevelDevice> GetConnectingDevices(ConnectionDeviceType connectionType);

        IEnumerable<ZalrevelDevice> GetWaitConnectingDevices(ConnectionDeviceType connectionType);

        /// <summary>
        /// This returns ZalrevelDevice, not ManikinDevice as the connected-manikin query does.
        /// </summary>
        IEnumerable<ZalrevelDevice> GetConnectingManikins(ConnectionDeviceType connectionType);

        IEnumerable<ZalrevelDevice> GetDisconnectingDevices(ConnectionDeviceType connectionType);

        IEnumerable<ManikinDevice> GetScannedManikins(ConnectionDeviceType connectionType);

        /// <summary>
        /// Takes no transport argument, unlike the scanned-manikins query.
        /// </summary>
        IEnumerable<AedDevice> GetScannedAedDevices();

        Task<DeviceInfo> GetDeviceInfoAsync(ManikinDevice manikin);

        Task<string> GetSerialNumberAsync(ZalrevelDevice device);

        /// <summary>
        /// The bool result reports the outcome of the rename.
        /// </summary>
        Task<bool> RenameMinikinAsync(ZalrevelDevice device, string name);
    }
}
