using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Simulation;
using Xamarin.Essentials;
using Xunit;
using Zalrevel.Ble;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Firmware;
using Zalrevel.Ble.Maintenance;
using Zalrevel.Dfu.Enums;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Enums;

namespace SkillReporter.Tests.Firmware
{
    /// <summary>Firmware installations on simulated devices, through Zalrevel.Ble's Device and Zalrevel.McuMgr.</summary>
    [Collection("Radio")]
    public class FirmwareTests : IAsyncLifetime
    {
        private SimulatedPeripheral _peripheral;

        static FirmwareTests()
        {
            FileSystem.HostFolder = Path.Combine(Path.GetTempPath(), "skillreporter-firmware-tests");
            FirmwarePackages.Add(Zalrevel.Ble.Firmware.LittleManikins.Packages.Latest);
        }

        public Task InitializeAsync() => Scanner.Instance.StartScanningAsync();

        public async Task DisposeAsync()
        {
            if (_peripheral != null) Radio.Remove(_peripheral);
            await Scanner.Instance.StopScanningAsync();
        }

        private async Task<Device> ConnectedAsync(SimulatedPeripheral peripheral)
        {
            _peripheral = Radio.Add(peripheral);
            var device = await Scanner.Instance.WaitForDeviceToAppearAsync(peripheral.Address).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.True(await device.ConnectAsync());
            return device;
        }

        [Fact]
        public async Task AnOutdatedManikinIsUpdatedToTheCataloguesLatestVersion()
        {
            var device = await ConnectedAsync(new SimulatedManikin((byte)ZalrevelDeviceType.LittleAnne, "Little Anne", "LA-1041", new Version(1, 4, 1, 127)));
            await device.ReadFirmwareInformationAsync();

            var installation = FirmwareInstallation.ForModule(device.GetNextModuleToUpdate());
            await device.RunFirmwareInstallationAsync(installation).WaitAsync(TimeSpan.FromSeconds(10));

            Assert.True(await device.ConnectAsync());
            await device.ReadFirmwareInformationAsync();
            Assert.Equal(new Version(1, 4, 2, 165), device.FirmwareVersion);
            Assert.Equal(FirmwareUpdateState.None, device.FirmwareUpdateState);
        }

        [Fact]
        public async Task AnInstallationWhoseDeviceVanishesEndsFailedWithTheDisconnection()
        {
            var manikin = new SimulatedManikin((byte)ZalrevelDeviceType.LittleJunior, "Little Junior", "LJ-2042", new Version(1, 4, 2, 134));
            var device = await ConnectedAsync(manikin);
            await device.ReadFirmwareInformationAsync();
            var installation = FirmwareInstallation.ForModule(device.GetNextModuleToUpdate());
            installation.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(FirmwareInstallation.DfuState) && installation.DfuState == DfuState.Uploading)
                    Radio.Remove(manikin);
            };

            await Assert.ThrowsAnyAsync<Exception>(() => device.RunFirmwareInstallationAsync(installation).WaitAsync(TimeSpan.FromSeconds(10)));

            Assert.Equal(MaintenanceOperationState.Failed, installation.State);
            Assert.Equal(DfuError.DeviceDisconnected, installation.DfuError);
            Assert.Equal(FirmwareUpdateState.None, device.FirmwareUpdateState);
        }

        [Fact]
        public async Task AnAedTrainerAdvertisesTheVersionInstalledOverMcuMgr()
        {
            _peripheral = Radio.Add(new SimulatedAedTrainer((byte)ZalrevelDeviceType.AED, "AED Trainer", "AED-7782"));
            var device = await Scanner.Instance.WaitForDeviceToAppearAsync(_peripheral.Address).WaitAsync(TimeSpan.FromSeconds(5));
            var package = Zalrevel.Ble.Firmware.Aeds.Packages.Latest.First();
            var installer = new Zalrevel.McuMgr.FirmwareInstaller.FirmwareInstaller(device.BluetoothDevice);
            var states = new System.Collections.Generic.List<EFirmwareInstallationState>();
            installer.StateChanged += (s, e) => states.Add(e.NewState);

            await installer.InstallAsync(File.ReadAllBytes((await package.StageAsync()).FullName), EFirmwareInstallationMode.TestAndConfirm).WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(EFirmwareInstallationState.Complete, states.Last());
            for (var waited = 0; device.AdvertisedAedInfo.FirmwareVersionFullFormat != package.Version; waited += 20)
            {
                Assert.True(waited < 5000, $"still advertising {device.AdvertisedAedInfo.FirmwareVersionFullFormat}");
                await Task.Delay(20);
            }
        }
    }
}
