using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Simulation;
using MvvmCross;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Devices.Items;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Tests.Core;
using SkillReporter.Tests.Start;
using Xamarin.Essentials;
using Xunit;
using Zalrevel.Ble.Constants.Enums;
using Resources = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Tests.Firmware
{
    /// <summary>"Install update" on the device list, as a user runs it in the phone host.</summary>
    [Collection("Phone")]
    public class InstallUpdateTests
    {
        [Fact]
        public void An_outdated_manikin_is_updated_from_its_options_and_shows_the_catalogues_version()
        {
            // One screen per step, so the assertions index the steps from the end.
            var screens = Phone.Run(null, Phone.SignIn.Concat(new[]
            {
                "add ResusciAnneQcpr Resusci Anne 1.22.0.163", "tap menu", "tap Devices", "tap add_circle", "tap Options", "select Manikin info", "back",
                "tap Options", "select Install update", "tap Update", "wait 8000", "tap OK", "tap Options", "select Manikin info",
            }).ToArray());

            // Screen ^9 follows the first "select Manikin info": the old version, with Install
            // update offered in the info popup.
            Assert.Contains("Main firmware\n1.22.0.163\n", screens[^9]);
            Assert.Contains("Install update", screens[^9].Split("-- popup (DeviceInfoView)")[1]);
            // Screen ^6 follows "select Install update"; ^4 follows the 8 s wait that lets the
            // update finish.
            Assert.Contains("The manikin restarts during the update.", screens[^6]);
            Assert.Contains("The manikin was updated.", screens[^4]);
            // The final info screen shows the catalogue's 1.22.0.164.
            Assert.Contains("Main firmware\n1.22.0.164\n", screens[^1]);
            Assert.Contains("The manikin is up to date.", screens[^1]);
        }
    }

    /// <summary>What the device item checks before it asks to update, and when a manikin it connects is outdated (BaseDeviceItemViewModel).</summary>
    [Collection(Core.AppCollection.Name)]
    public class InstallUpdateRulesTests : IAsyncLifetime
    {
        private readonly IManikinsService manikins = Mvx.IoCProvider.Resolve<IManikinsService>();
        private readonly List<(string Method, object[] Arguments)> dialogs = new List<(string, object[])>();
        private SimulatedManikin simulated;

        static InstallUpdateRulesTests()
        {
            Zalrevel.Ble.FirmwarePackages.Add(Zalrevel.Ble.Firmware.LittleManikins.Packages.Latest);
        }

        public Task InitializeAsync() => manikins.StartSearchingDevicesAsync(ConnectionDeviceType.Ble);

        public async Task DisposeAsync()
        {
            // Devices are disconnected before the simulated manikin leaves the radio and the
            // search stops.
            await manikins.DisconnectAllDevices();
            if (simulated != null) Radio.Remove(simulated);
            await manikins.StopSearchingDevicesAsync(ConnectionDeviceType.Ble);
        }

        /// <summary>The manikin's item on the device list, built with the dialogs recorded (answered by default: no choice) and storage granted or not.</summary>
        private async Task<BleDeviceItemViewModel> ItemAsync(ZalrevelDeviceType type, Version firmware, int rssi = -60, bool storage = true)
        {
            // A fresh serial number per item keeps each test's manikin distinct from those left by
            // others.
            simulated = Radio.Add(new SimulatedManikin((byte)type, type.ToString(), $"SN-{Guid.NewGuid():N}", firmware) { Rssi = rssi });
            var device = (await manikins.ScannedAsync(simulated)).Single();
            // The fakes are registered only while the item is built; the finally puts the app's
            // own services back for later resolutions.
            var appServices = (Mvx.IoCProvider.Resolve<IDialogService>(), Mvx.IoCProvider.Resolve<IPhoneActionService>());
            Mvx.IoCProvider.RegisterSingleton(FirmwareTests.Fake<IDialogService>.With((method, args) =>
            {
                lock (dialogs) dialogs.Add((method.Name, args));
                // A null answer becomes the default result, so every dialog reads as dismissed
                // without a choice.
                return null;
            }));
            Mvx.IoCProvider.RegisterSingleton(FirmwareTests.Fake<IPhoneActionService>.With((method, args) =>
                method.Name == nameof(IPhoneActionService.RequestStoragePermissionAsync) ? Task.FromResult(storage) : null));
            try
            {
                return new BleDeviceItemViewModel(device, true, "Devices");
            }
            finally
            {
                Mvx.IoCProvider.RegisterSingleton(appServices.Item1);
                Mvx.IoCProvider.RegisterSingleton(appServices.Item2);
            }
        }

        public enum Refusal { None, Learner, PhoneBattery, ManikinBatteryLow, ManikinBatteryCritical, Signal, Storage }

        /// <summary>The first dialog "Install update" shows: the first refusal checked, else the confirmation.</summary>
        [Theory]
        [InlineData(Refusal.Learner, nameof(Resources.SignInUpdateDialog_Title))]
        [InlineData(Refusal.PhoneBattery, nameof(Resources.DialogView_Device_Battery_Title))]
        [InlineData(Refusal.ManikinBatteryLow, nameof(Resources.DialogView_Manikin_Battery_Title))]
        [InlineData(Refusal.ManikinBatteryCritical, nameof(Resources.DialogView_Manikin_Battery_Title))]
        [InlineData(Refusal.Signal, nameof(Resources.DialogView_Manikin_Signal_Strength_Title))]
        [InlineData(Refusal.Storage, nameof(Resources.StoragePermissionPopup_Title))]
        [InlineData(Refusal.None, nameof(Resources.DialogView_Confirm_Update_Title))]
        public async Task InstallUpdateAsksInTurnForASignedInUserChargedBatteriesASignalAndStorage(Refusal refusal, string title)
        {
            // -90 dBm is the weak signal for that refusal; otherwise -60. Storage is granted
            // unless storage is the refusal.
            var item = await ItemAsync(ZalrevelDeviceType.ResusciAnneQcpr, new Version(1, 22, 0, 163), refusal == Refusal.Signal ? -90 : -60, refusal != Refusal.Storage);
            item.BatteryState = refusal == Refusal.ManikinBatteryLow ? DeviceBatteryState.Low
                : refusal == Refusal.ManikinBatteryCritical ? DeviceBatteryState.Critical : DeviceBatteryState.Full;
            var settings = Mvx.IoCProvider.Resolve<ISettingService>();
            settings.IsLearnerUser = refusal == Refusal.Learner;
            // 0.09 is the low phone charge; the others run at 0.5.
            Battery.ChargeLevel = refusal == Refusal.PhoneBattery ? 0.09 : 0.5;
            try
            {
                await item.InstallUpdateCommand.ExecuteAsync();
            }
            finally
            {
                // Reset in the finally so the learner flag and charge level do not leak into other
                // tests in the collection.
                settings.IsLearnerUser = false;
                Battery.ChargeLevel = 1.0;
            }

            // The first argument of the first dialog is its title text, compared with the resource
            // named in the case.
            Assert.Equal(typeof(Resources).GetProperty(title).GetValue(null), dialogs.First().Arguments[0]);
        }

        /// <summary>
        /// Connecting a Little Anne or Junior whose firmware awaits a package: below the outdated version it is restricted
        /// (and disconnected when the user does not update), at that version a Junior is limited; newer firmware is not mentioned.
        /// </summary>
        [Theory]
        [InlineData(ZalrevelDeviceType.LittleAnne, "1.4.1.126", FirmwareRestrictionType.Restricted)]
        [InlineData(ZalrevelDeviceType.LittleAnne, "1.4.1.127", FirmwareRestrictionType.None)]
        [InlineData(ZalrevelDeviceType.LittleJunior, "1.4.1.127", FirmwareRestrictionType.Limited)]
        [InlineData(ZalrevelDeviceType.LittleAnne, "1.4.2.134", null)]
        public async Task ConnectingAnOutdatedLittleManikinTellsHowFarItIsRestricted(ZalrevelDeviceType type, string firmware, FirmwareRestrictionType? restriction)
        {
            var item = await ItemAsync(type, Version.Parse(firmware));

            await item.ConnectCommand.ExecuteAsync();

            // The restriction is the dialog's second argument. With no such dialog, FirstOrDefault
            // gives null, as for newer firmware.
            Assert.Equal(restriction, dialogs.Where(d => d.Method == nameof(IDialogService.ShowFirmwareUpdateInfoAsync)).Select(d => (FirmwareRestrictionType?)d.Arguments[1]).FirstOrDefault());
            // A restricted manikin ends Available because the default answer declines the update
            // and it is disconnected; other cases stay Connected.
            Assert.Equal(restriction == FirmwareRestrictionType.Restricted ? DeviceState.Available : DeviceState.Connected, item.Device.State);
        }
    }
}
