using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Simulation;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Tests.Core;
using Xunit;
using Zalrevel.Ble.Constants.Enums;

namespace SkillReporter.Tests.Manikins
{
    /// <summary>ManikinsService as the app registers it, with simulated Bluetooth manikins in range.</summary>
    [Collection(AppCollection.Name)]
    public class ManikinsServiceTests : IAsyncLifetime
    {
        private readonly IManikinsService manikins = Mvx.IoCProvider.Resolve<IManikinsService>();
        private readonly List<SimulatedManikin> inRange = new List<SimulatedManikin>();

        public Task InitializeAsync() => manikins.StartSearchingDevicesAsync(ConnectionDeviceType.Ble);

        public async Task DisposeAsync()
        {
            await manikins.DisconnectAllDevices();
            inRange.ForEach(Radio.Remove);
            await manikins.StopSearchingDevicesAsync(ConnectionDeviceType.Ble);
        }

        /// <summary>Puts manikins in range and waits until the device list (as the view models refresh it) shows them.</summary>
        private async Task<List<ManikinDevice>> FoundAsync(int count)
        {
            var added = Enumerable.Range(0, count)
                .Select(i => Radio.Add(new SimulatedManikin((byte)ZalrevelDeviceType.ResusciAnneQcpr, $"Anne {i}", $"RA-{Guid.NewGuid():N}")))
                .ToList();
            inRange.AddRange(added);
            return (await manikins.ScannedAsync(added.ToArray())).Cast<ManikinDevice>().ToList();
        }

        private List<ManikinDevice> Mine(IEnumerable<ZalrevelDevice> devices) =>
            devices.OfType<ManikinDevice>().Where(d => inRange.Any(p => p.Address == d.Id)).ToList();

        [Fact]
        public async Task TwoConnectedManikinsAreListedWithTheirDataAndDisconnectingRemovesThem()
        {
            var found = await FoundAsync(2);
            var published = new List<(ZalrevelDevice Device, DeviceState State)>();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var token = messenger.Subscribe<UpdateDeviceStatusMessage>(m => { lock (published) published.Add((m.Device, m.Device.State)); }, MvxReference.Strong);
            try
            {
                foreach (var manikin in found)
                    Assert.Equal(DeviceState.Connected, await manikins.ConnectDeviceAsync(manikin));

                Assert.Equal(found.Select(m => m.Id).OrderBy(id => id), Mine(manikins.GetConnectedManikins(ConnectionDeviceType.Ble)).Select(m => m.Id).OrderBy(id => id));
                foreach (var manikin in found)
                {
                    var data = manikins.DevicesExtraData.Single(d => d.Device == manikin);
                    Assert.Equal(ConnectionDeviceType.Ble, data.ConnectionDeviceType);
                    Assert.Equal(inRange.Single(p => p.Address == manikin.Id).SerialNumber, data.DeviceInfo.SerialNumber);
                    Assert.Equal(data.SessionId, manikins.GetCurrentSessionId(manikin));
                    Assert.Contains((manikin, DeviceState.Connected), published);
                }

                foreach (var manikin in found)
                    await manikins.DisconnectDeviceAsync(manikin);

                Assert.Empty(Mine(manikins.GetConnectedManikins(ConnectionDeviceType.Ble)));
                Assert.DoesNotContain(manikins.DevicesExtraData, d => found.Contains(d.Device));
                Assert.All(found, m => Assert.Equal(DeviceState.Available, m.State));
                Assert.All(found, m => Assert.False(m.BleDevice.IsConnected));
            }
            finally
            {
                messenger.Unsubscribe<UpdateDeviceStatusMessage>(token);
            }
        }

        [Fact]
        public async Task ASeventhConnectionIsRefused()
        {
            var found = await FoundAsync(7);

            foreach (var manikin in found.Take(6))
                Assert.Equal(DeviceState.Connected, await manikins.ConnectDeviceAsync(manikin));
            var seventh = await manikins.ConnectDeviceAsync(found[6]);

            Assert.NotEqual(DeviceState.Connected, seventh);
            Assert.False(found[6].BleDevice.IsConnected);
            Assert.DoesNotContain(manikins.DevicesExtraData, d => d.Device == found[6]);
            Assert.Equal(6, manikins.GetConnectedDevices(ConnectionDeviceType.Ble).Count());
        }

        [Fact]
        public async Task TheLifetimeRuntimeIsReportedInSeconds()
        {
            var manikin = (await FoundAsync(1)).Single();
            // Powered on once, 0 minutes on the adapter, 5 on batteries.
            var runTime = Zalrevel.Ble.ServiceDefinitions.DeviceLifeTimeDataServiceDefinition.RunTimeStatistics;
            inRange.Single().Characteristic(runTime.ServiceId, runTime.CharacteristicId).Value = new uint[] { 1, 0, 5 }.SelectMany(BitConverter.GetBytes).ToArray();
            Assert.Equal(DeviceState.Connected, await manikins.ConnectDeviceAsync(manikin));

            Assert.Equal(300, (await manikins.GetManikinLifeTimeData(manikin)).LifeTimeRunTimeSeconds);
        }
    }
}
