/*
 * Wraps phone platform features for the core: Bluetooth state with a change event, Bluetooth,
 * location and storage permissions, opening settings pages, the device id, orientation locking and
 * metric-unit detection.
 */
using System;
using System.Threading.Tasks;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts;
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Services.ApplicationServices.PhoneAction
{
    public interface IPhoneActionService
    {
        event EventHandler<BluetoothStateEventArgs> BluetoothStateChanged;

        Task<bool> GetBluetoothIsEnabledAsync();

        Task OpenBluetoothSettingsAsync();

        Task OpenApplicationSettingsAsync();

        Task<bool> RequestBluetoothAccessAsync(bool promptInformation);

        Task<bool> HaveBluetoothAccessAsync();

        Task<bool> HaveLocationAccessAsync();

        Task<bool> RequestLocationAccessAsync(bool promptInformation);

        bool IsLocationAvailable();

        Task OpenLocationSettingsAsync();

        string GetDeviceId();

        Task<bool> RequestStoragePermissionAsync();

        /// <summary>
        /// Supplies an IFirmwareInstaller from the McuMgr firmware installer contracts for the
        /// given device.
        /// </summary>
        IFirmwareInstaller GetFirmwareInstaller(ZalrevelDevice device);

        void LockLandscapeOrientation();

        void UnlockOrientation();

        bool IsMetricUnit();
    }
}
