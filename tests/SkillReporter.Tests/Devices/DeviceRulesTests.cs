using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Simulation;
using MvvmCross;
using MvvmCross.Navigation;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Core.Presentation.ViewModels.Devices.Items;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Core.Presentation.ViewModels.Training.Items;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Tests.Core;
using Xunit;
using Zalrevel.Ble.Constants.Enums;

namespace SkillReporter.Tests.Devices
{
    /// <summary>
    /// The device screens' own rules with simulated Bluetooth devices in range: which manikins a training type
    /// enables, which devices and tiles the user's edition gets, the list's six-device limit, a failed connect tried again.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class DeviceRulesTests : IAsyncLifetime
    {
        private readonly IManikinsService manikins = Mvx.IoCProvider.Resolve<IManikinsService>();
        private readonly ISettingService settings = Mvx.IoCProvider.Resolve<ISettingService>();
        private readonly List<SimulatedPeripheral> inRange = new List<SimulatedPeripheral>();
        private bool? edition;

        public Task InitializeAsync()
        {
            edition = settings.IsFreeUser;
            return manikins.StartSearchingDevicesAsync(ConnectionDeviceType.Ble);
        }

        public async Task DisposeAsync()
        {
            settings.IsFreeUser = edition;
            await manikins.DisconnectAllDevices();
            inRange.ForEach(Radio.Remove);
            await manikins.StopSearchingDevicesAsync(ConnectionDeviceType.Ble);
        }

        private IEnumerable<ZalrevelDevice> Scanned() =>
            manikins.GetScannedManikins(ConnectionDeviceType.Ble).Concat<ZalrevelDevice>(manikins.GetScannedAedDevices());

        /// <summary>Puts devices in range and waits until the scanner lists them (as the screens refresh it).</summary>
        private async Task<List<ZalrevelDevice>> FoundAsync(params ZalrevelDeviceType[] types)
        {
            var added = types.Select(t => Radio.Add(ZalrevelDeviceTypes.AedFamily.Contains(t)
                    ? new SimulatedAedTrainer((byte)t, t.ToString(), $"SN-{Guid.NewGuid():N}")
                    : (SimulatedPeripheral)new SimulatedManikin((byte)t, t.ToString(), $"SN-{Guid.NewGuid():N}")))
                .ToList();
            inRange.AddRange(added);
            return await manikins.ScannedAsync(added.ToArray());
        }

        /// <summary>CPR takes every manikin; HPCPR no Little firmware; choking infant only a Little Baby: a tap connects only those.</summary>
        [Theory]
        [InlineData(TrainingNavigationType.CPR, ZalrevelDeviceType.LittleAnneQcpr, true)]
        [InlineData(TrainingNavigationType.HPCPR, ZalrevelDeviceType.LittleAnneQcpr, false)]
        [InlineData(TrainingNavigationType.HPCPR, ZalrevelDeviceType.ResusciAnneQcpr, true)]
        [InlineData(TrainingNavigationType.ChokingBaby, ZalrevelDeviceType.LittleBaby, true)]
        [InlineData(TrainingNavigationType.ChokingBaby, ZalrevelDeviceType.ResusciBaby, false)]
        [InlineData(TrainingNavigationType.ChokingBaby, ZalrevelDeviceType.LittleAnneQcpr, false)]
        public async Task TheTrainingTypeDecidesWhichManikinsTheListLetsConnect(TrainingNavigationType training, ZalrevelDeviceType type, bool enabled)
        {
            var manikin = (await FoundAsync(type)).Single();
            var list = (TrainingDevicesViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TrainingDevicesViewModel));
            list.Prepare(new TrainingDevicesParameter(training));
            await list.Initialize();

            list.ViewAppeared();
            BaseDeviceItemViewModel item = null;
            for (var waited = 0; item == null; waited += 50)
            {
                Assert.True(waited < 5000, "the manikin is not listed within 5 s");
                await Task.Delay(50);
                item = list.BleManikinsItemSource.OfType<BaseDeviceItemViewModel>().FirstOrDefault(i => i.Device == manikin);
            }
            list.ViewDisappeared();
            await item.ConnectCommand.ExecuteAsync();

            Assert.Equal(enabled, item.IsEnable);
            Assert.Equal(enabled, manikin.State == DeviceState.Connected);
        }

        /// <summary>
        /// A free user's scan leaves out TrueStand and Brayder devices and the training choice has no HPCPR tile;
        /// a paying user gets both. AED trainers are listed for everyone.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task TheUsersEditionDecidesTheDevicesAndTilesOffered(bool isFree)
        {
            settings.IsFreeUser = false;
            var found = await FoundAsync(ZalrevelDeviceType.TrueStandTsml, ZalrevelDeviceType.AED);

            settings.IsFreeUser = isFree;
            manikins.UpdateNewDevicesAsync(ConnectionDeviceType.Ble);
            var choice = (ChooseTrainingViewModel)Mvx.IoCProvider.IoCConstruct(typeof(ChooseTrainingViewModel));
            await choice.Initialize();

            Assert.Equal(!isFree, Scanned().Contains(found[0]));
            Assert.Contains(found[1], manikins.GetScannedAedDevices());
            Assert.Equal(!isFree, choice.ItemSource.OfType<TrainingNavigationItemViewModel>().Any(t => t.TrainingType == TrainingNavigationType.HPCPR));
        }

        /// <summary>A manikin whose connect failed (Bluetooth off) is offered again by the search that Bluetooth back on starts: its item connects it.</summary>
        [Fact]
        public async Task AManikinWhoseConnectFailedConnectsOnceBluetoothIsBack()
        {
            var manikin = (await FoundAsync(ZalrevelDeviceType.LittleAnneQcpr)).Single();
            var item = new BleDeviceItemViewModel(manikin, true, "Training Devices View");
            Radio.IsOn = false;
            try
            {
                await item.ConnectCommand.ExecuteAsync();
            }
            finally
            {
                Radio.IsOn = true;
            }
            Assert.Equal(DeviceState.Failed, manikin.State);

            await manikins.StartSearchingDevicesAsync(ConnectionDeviceType.Ble);
            await item.ConnectCommand.ExecuteAsync();

            Assert.Equal(DeviceState.Connected, manikin.State);
        }

        /// <summary>With six devices connected a listed seventh offers no connect; tapped, it shows the limit's prompt and stays unconnected.</summary>
        [Fact]
        public async Task ASeventhManikinTappedInTheListShowsTheLimitsPrompt()
        {
            var found = await FoundAsync(Enumerable.Repeat(ZalrevelDeviceType.ResusciAnneQcpr, 7).ToArray());
            foreach (var manikin in found.Take(6))
                Assert.Equal(DeviceState.Connected, await manikins.ConnectDeviceAsync(manikin));
            var item = new BleDeviceItemViewModel(found[6], true, "Training Devices View");
            var navigation = Fake<IMvxNavigationService>.Of(Mvx.IoCProvider.Resolve<IMvxNavigationService>());
            var shown = navigation.Arguments.Count;

            Assert.False(item.CanConnect);
            await item.ConnectCommand.ExecuteAsync();

            Assert.Equal(DeviceState.Available, found[6].State);
            Assert.Contains(navigation.Arguments.Skip(shown), a => a.OfType<DialogParameter>().Any(p => p.Title == Resources.ManikinsView_Max_Limit_Title));
        }
    }
}
