using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Simulation;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Firmware;
using SkillReporter.Core.Services.Manikins;
using Xamarin.Essentials;
using Xunit;
using Zalrevel.Ble;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Firmware;
using Zalrevel.Ble.Maintenance;
using Zalrevel.Dfu.Enums;

namespace SkillReporter.Tests.Firmware
{
    /// <summary>Firmware updates of simulated devices through Core's FirmwareService and Zalrevel.Ble's installations.</summary>
    [Collection("Radio")]
    public class FirmwareTests : IAsyncLifetime
    {
        private SimulatedPeripheral _peripheral;

        // The app data lives in the Radio collection's temp folder (AppFixture).
        static FirmwareTests()
        {
            FirmwarePackages.Add(Zalrevel.Ble.Firmware.LittleManikins.Packages.Latest);
        }

        public Task InitializeAsync() => Scanner.Instance.StartScanningAsync();

        public async Task DisposeAsync()
        {
            if (_peripheral != null) Radio.Remove(_peripheral);
            await Scanner.Instance.StopScanningAsync();
        }

        private async Task<Device> AppearedAsync(SimulatedPeripheral peripheral)
        {
            _peripheral = Radio.Add(peripheral);
            return await Scanner.Instance.WaitForDeviceToAppearAsync(peripheral.Address).WaitAsync(TimeSpan.FromSeconds(5));
        }

        /// <summary>Core's FirmwareService with the app's services played by fakes: storage granted, the Android head's McuMgr installer, reconnection as ManikinsService connects (connect, read the firmware).</summary>
        private static FirmwareService Service() => new FirmwareService(
            Fake<IManikinsService>.With((method, args) => method.Name == nameof(IManikinsService.ReconnectManikinAsync) ? ReconnectAsync(((ZalrevelDevice)args[0]).BleDevice) : null),
            Fake<IPhoneActionService>.With((method, args) => method.Name switch
            {
                nameof(IPhoneActionService.RequestStoragePermissionAsync) => Task.FromResult(true),
                nameof(IPhoneActionService.GetFirmwareInstaller) => new Zalrevel.McuMgr.FirmwareInstaller.FirmwareInstaller(((ZalrevelDevice)args[0]).BleDevice.BluetoothDevice),
                _ => null,
            }),
            Fake<IDialogService>.With((method, args) => null));

        private static async Task ReconnectAsync(Device device)
        {
            await device.ConnectAsync();
            await device.ReadFirmwareInformationAsync();
        }

        [Fact]
        public async Task AnOutdatedManikinIsUpdatedToTheCataloguesLatestVersion()
        {
            var device = await AppearedAsync(new SimulatedManikin((byte)ZalrevelDeviceType.LittleAnne, "Little Anne", "LA-1041", new Version(1, 4, 1, 127)));
            await ReconnectAsync(device);
            var progress = new Reports();

            Assert.True(await Service().UpdateFirmwareAsync(new ManikinDevice(device), progress).WaitAsync(TimeSpan.FromSeconds(20)));

            Assert.Equal(new Version(1, 4, 2, 165), device.FirmwareVersion);
            Assert.Equal(FirmwareUpdateState.None, device.FirmwareUpdateState);
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public async Task AnInstallationWhoseDeviceVanishesEndsFailedWithTheDisconnection()
        {
            var manikin = new SimulatedManikin((byte)ZalrevelDeviceType.LittleJunior, "Little Junior", "LJ-2042", new Version(1, 4, 2, 134));
            var device = await AppearedAsync(manikin);
            await ReconnectAsync(device);
            var installation = FirmwareInstallation.ForModule(device.GetNextModuleToUpdate());
            installation.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(FirmwareInstallation.DfuState) && installation.DfuState == DfuState.Uploading)
                    Radio.Remove(manikin);
            };

            await Assert.ThrowsAnyAsync<Exception>(() => device.RunFirmwareInstallationAsync(installation).WaitAsync(TimeSpan.FromSeconds(10)));

            Assert.Equal(MaintenanceOperationState.Failed, installation.State);
            Assert.Equal(DfuError.DeviceDisconnected, installation.DfuError);
            Assert.Equal(FirmwareUpdateState.PreparingForDfu, device.FirmwareUpdateState);
        }

        [Fact]
        public async Task TryingAgainAfterTheManikinVanishedMidwayInstallsOnceItIsBack()
        {
            var manikin = new SimulatedManikin((byte)ZalrevelDeviceType.LittleJunior, "Little Junior", "LJ-2043", new Version(1, 4, 2, 134));
            var device = await AppearedAsync(manikin);
            await ReconnectAsync(device);
            var service = Service();
            var reports = 0;
            var vanishing = new Progress(_ =>
            {
                if (++reports == 2) Radio.Remove(manikin);
            });

            await Assert.ThrowsAnyAsync<Exception>(() => service.UpdateFirmwareAsync(new ManikinDevice(device), vanishing).WaitAsync(TimeSpan.FromSeconds(20)));
            Radio.Add(manikin);

            Assert.True(await service.UpdateFirmwareAsync(new ManikinDevice(device), new Reports()).WaitAsync(TimeSpan.FromSeconds(20)));
            Assert.Equal(new Version(1, 4, 2, 159), manikin.FirmwareVersion);
        }

        [Fact]
        public async Task AnAedTrainerIsUpdatedToTheCataloguesLatestImageOverMcuMgr()
        {
            var device = await AppearedAsync(new SimulatedAedTrainer((byte)ZalrevelDeviceType.AED, "AED Trainer", "AED-7782"));
            for (var waited = 0; device.AdvertisedAedInfo.SerialNumber == null; waited += 20)
            {
                Assert.True(waited < 5000, "no serial number advertised");
                await Task.Delay(20);
            }
            var progress = new Reports();

            Assert.True(await Service().UpdateFirmwareAsync(new AedDevice(device), progress).WaitAsync(TimeSpan.FromSeconds(10)));

            Assert.Equal(100, progress.Last());
            var latest = Zalrevel.Ble.Firmware.Aeds.Packages.Latest.First().Version;
            // Looked up by its id: a trainer that restarts slowly may disappear and come back as a new scanned device.
            Version Advertised() => Scanner.Instance.GetDeviceOrDefault(device.Id)?.AdvertisedAedInfo.FirmwareVersionFullFormat;
            for (var waited = 0; Advertised() != latest; waited += 20)
            {
                Assert.True(waited < 20000, $"still advertising {Advertised()}");
                await Task.Delay(20);
            }
        }

        [Fact]
        public async Task AnAedTrainerThatVanishesDuringItsUpdateReportsTheUpdateFailed()
        {
            var trainer = new SimulatedAedTrainer((byte)ZalrevelDeviceType.AED, "AED Trainer", "AED-7783");
            var device = await AppearedAsync(trainer);
            var vanishing = new Progress(_ => Radio.Remove(trainer));

            Assert.False(await Service().UpdateFirmwareAsync(new AedDevice(device), vanishing).WaitAsync(TimeSpan.FromSeconds(20)));
        }

        /// <summary>Each report handed to an action as it is made.</summary>
        private sealed class Progress : IProgress<UpdatingFirmwareProgress>
        {
            private readonly Action<UpdatingFirmwareProgress> _report;

            public Progress(Action<UpdatingFirmwareProgress> report) => _report = report;

            public void Report(UpdatingFirmwareProgress value) => _report(value);
        }

        /// <summary>The progress percentages reported, in order.</summary>
        private sealed class Reports : List<int>, IProgress<UpdatingFirmwareProgress>
        {
            public void Report(UpdatingFirmwareProgress value)
            {
                lock (this) Add(value.Progress);
            }
        }

        /// <summary>An interface answered by a function; a null answer gives the return type's default (a completed task).</summary>
        public class Fake<T> : DispatchProxy where T : class
        {
            private Func<MethodInfo, object[], object> _answer;

            public static T With(Func<MethodInfo, object[], object> answer)
            {
                var fake = Create<T, Fake<T>>();
                ((Fake<T>)(object)fake)._answer = answer;
                return fake;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                var type = method.ReturnType;
                var result = _answer(method, args);
                if (result != null || type == typeof(void)) return result;
                if (type == typeof(Task)) return Task.CompletedTask;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GenericTypeArguments[0]).Invoke(null, new[] { Default(type.GenericTypeArguments[0]) });
                return Default(type);
            }

            private static object Default(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
