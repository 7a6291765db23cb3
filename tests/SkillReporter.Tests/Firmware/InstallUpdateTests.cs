using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Simulation;
using MvvmCross;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Presentation.ViewModels.Devices.Items;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Tests.Start;
using Xamarin.Essentials;
using Xunit;
using Zalrevel.Ble;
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
            var screens = Phone.Run(null, Phone.SignIn.Concat(new[]
            {
                "add ResusciAnneQcpr Resusci Anne 1.22.0.163", "tap menu", "tap Devices", "tap add_circle",
                "tap Options", "select Install update", "tap Update", "wait 8000", "tap OK", "tap Options", "select Manikin info",
            }).ToArray());

            Assert.Contains("The manikin restarts during the update.", screens[^6]);
            Assert.Contains("The manikin was updated.", screens[^4]);
            Assert.Contains("Main firmware\n1.22.0.164\n", screens[^1]);
            Assert.Contains("The manikin is up to date.", screens[^1]);
        }
    }

    /// <summary>What the device item's "Install update" checks before it asks to update (BaseDeviceItemViewModel).</summary>
    [Collection(Core.AppCollection.Name)]
    public class InstallUpdateRulesTests : IAsyncLifetime
    {
        private SimulatedManikin simulated;

        public Task InitializeAsync() => Scanner.Instance.StartScanningAsync();

        public async Task DisposeAsync()
        {
            if (simulated != null) Radio.Remove(simulated);
            await Scanner.Instance.StopScanningAsync();
        }

        public enum Refusal { None, Learner, PhoneBattery, ManikinBatteryLow, ManikinBatteryCritical, Signal, Storage }

        /// <summary>The first dialog the item shows: the first refusal checked, else the confirmation.</summary>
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
            simulated = new SimulatedManikin((byte)ZalrevelDeviceType.ResusciAnneQcpr, "Resusci Anne", $"SN-{Guid.NewGuid():N}", new Version(1, 22, 0, 163))
            {
                Rssi = refusal == Refusal.Signal ? -90 : -60,
            };
            var device = await Scanner.Instance.WaitForDeviceToAppearAsync(Radio.Add(simulated).Address).WaitAsync(TimeSpan.FromSeconds(5));
            var titles = new List<string>();
            var dialogs = FirmwareTests.Fake<IDialogService>.With((method, args) =>
            {
                if (method.Name.StartsWith("Show")) titles.Add(args.FirstOrDefault() as string);
                return null;
            });
            var phone = FirmwareTests.Fake<IPhoneActionService>.With((method, args) =>
                method.Name == nameof(IPhoneActionService.RequestStoragePermissionAsync) ? Task.FromResult(refusal != Refusal.Storage) : null);
            var settings = Mvx.IoCProvider.Resolve<ISettingService>();
            var (appDialogs, appPhone) = (Mvx.IoCProvider.Resolve<IDialogService>(), Mvx.IoCProvider.Resolve<IPhoneActionService>());
            Mvx.IoCProvider.RegisterSingleton(dialogs);
            Mvx.IoCProvider.RegisterSingleton(phone);
            settings.IsLearnerUser = refusal == Refusal.Learner;
            Battery.ChargeLevel = refusal == Refusal.PhoneBattery ? 0.09 : 0.5;
            try
            {
                var item = new BleDeviceItemViewModel(new ManikinDevice(device), true, "Devices")
                {
                    BatteryState = refusal == Refusal.ManikinBatteryLow ? DeviceBatteryState.Low
                        : refusal == Refusal.ManikinBatteryCritical ? DeviceBatteryState.Critical : DeviceBatteryState.Full,
                };

                await item.InstallUpdateCommand.ExecuteAsync();
            }
            finally
            {
                Mvx.IoCProvider.RegisterSingleton(appDialogs);
                Mvx.IoCProvider.RegisterSingleton(appPhone);
                settings.IsLearnerUser = false;
                Battery.ChargeLevel = 1.0;
            }

            Assert.Equal(typeof(Resources).GetProperty(title).GetValue(null), titles.First());
        }
    }
}
