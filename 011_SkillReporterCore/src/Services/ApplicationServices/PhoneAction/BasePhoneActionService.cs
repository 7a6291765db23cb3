/*
 * Provides the shared part of the phone services: storage permission requests, landscape locking,
 * the Bluetooth adapter state and the forwarding of adapter changes. Platform subclasses supply
 * the device id, settings navigation, Bluetooth and location access, units and firmware
 * installers. The base constructor starts Initialize, which subscribes to the scanner's adapter
 * events. From then on, every adapter change is re-raised as BluetoothStateChanged.
 */
using System;
using System.Threading.Tasks;

using Zalrevel.Ble;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts;

using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Devices;

using Xamarin.Essentials;
using Xamarin.Forms;

using Permissions = Xamarin.Essentials.Permissions;

namespace SkillReporter.Core.Services.ApplicationServices.PhoneAction
{
    public abstract class BasePhoneActionService : IPhoneActionService
    {
        /// <summary>
        /// Initialize is a virtual call made from the base constructor, so an override runs before
        /// the subclass constructor body and cannot rely on fields that body sets. Its task is not
        /// awaited.
        /// </summary>
        public BasePhoneActionService()
        {
            Initialize().Forget();
        }

        public abstract string GetDeviceId();

        public abstract bool IsLocationAvailable();

        public abstract Task OpenApplicationSettingsAsync();

        public abstract Task OpenBluetoothSettingsAsync();

        public abstract Task OpenLocationSettingsAsync();

        /// <summary>
        /// Reads the scanner's current adapter flag synchronously; a platform subclass can override
        /// this with its own query.
        /// </summary>
        public virtual Task<bool> GetBluetoothIsEnabledAsync() => Task.FromResult(Scanner.Instance.IsAdapterOn);

        public event EventHandler<BluetoothStateEventArgs> BluetoothStateChanged;

        public abstract Task<bool> RequestBluetoothAccessAsync(bool promptInformation);

        public abstract Task<bool> HaveBluetoothAccessAsync();

        public abstract Task<bool> HaveLocationAccessAsync();

        public abstract Task<bool> RequestLocationAccessAsync(bool promptInformation);

        /// <summary>
        /// Android 13 and later return true at once without calling any permission API; 14.0 passes
        /// the check, while 12.1 continues. On other versions, read and write are each checked and
        /// requested only when not already granted, and both must end up granted.
        /// </summary>
        public virtual async Task<bool> RequestStoragePermissionAsync()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android && DeviceInfo.Version >= Version.Parse("13.0"))
            {
                return true;
            }

            var storagePermissionRead = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (storagePermissionRead != PermissionStatus.Granted)
            {
                storagePermissionRead = await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            var storagePermissionWrite = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (storagePermissionWrite != PermissionStatus.Granted)
            {
                storagePermissionWrite = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }

            return storagePermissionRead == PermissionStatus.Granted && storagePermissionWrite == PermissionStatus.Granted;
        }

        /// <summary>
        /// Desktop devices are left unchanged.
        /// </summary>
        public void LockLandscapeOrientation()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                return;
            }

            // A device already in Landscape or LandscapeFlipped keeps its current orientation; any
            // other orientation is forced to Landscape.
            if (CrossDeviceOrientation.Current.CurrentOrientation == DeviceOrientations.Landscape ||  CrossDeviceOrientation.Current.CurrentOrientation == DeviceOrientations.LandscapeFlipped)
            {
                CrossDeviceOrientation.Current.LockOrientation(CrossDeviceOrientation.Current.CurrentOrientation);
                return;
            }

            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
        }

        /// <summary>
        /// Desktop is skipped here as well, matching LockLandscapeOrientation.
        /// </summary>
        public void UnlockOrientation()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                return;
            }

            CrossDeviceOrientation.Current.UnlockOrientation();
        }

        public abstract IFirmwareInstaller GetFirmwareInstaller(ZalrevelDevice device);

        public abstract bool IsMetricUnit();

        /// <summary>
        /// Returns an already completed task, so the unawaited call in the constructor has finished
        /// subscribing by the time the constructor returns.
        /// </summary>
        protected virtual Task Initialize()
        {
            Scanner.Instance.AdapterStateChanged += OnAdapterStateChanged;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Re-raises the scanner's adapter flag with this service as sender; nothing is raised when
        /// no handler is attached.
        /// </summary>
        protected void OnAdapterStateChanged(object sender, bool e)
        {
            BluetoothStateChanged?.Invoke(this, new BluetoothStateEventArgs(e));
        }
    }
}
