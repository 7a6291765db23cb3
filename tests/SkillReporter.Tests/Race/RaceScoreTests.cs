using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Simulation;
using MvvmCross;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Presentation.ViewModels.Race.Items;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Tests.Core;
using Xunit;
using Zalrevel.Ble.Constants.Enums;

namespace SkillReporter.Tests.Race
{
    /// <summary>A race player's score: the manikin's moving-average score sampled on each tick of the race, averaged at the stop; each race on its own.</summary>
    [Collection(AppCollection.Name)]
    public class RaceScoreTests
    {
        /// <summary>
        /// The samples are 100, 100 and 80, so the score is 280 / 3 = 93.333. The session stores
        /// the whole number 93.
        /// </summary>
        [Fact]
        public async Task The_final_score_is_the_average_of_the_scores_sampled_while_the_player_compressed()
        {
            var manikins = Mvx.IoCProvider.Resolve<IManikinsService>();
            var simulated = Radio.Add(new SimulatedManikin((byte)ZalrevelDeviceType.LittleAnneQcpr, "Racer", $"LA-{Guid.NewGuid():N}"));
            await manikins.StartSearchingDevicesAsync(ConnectionDeviceType.Ble);
            try
            {
                var manikin = (ManikinDevice)(await manikins.ScannedAsync(simulated)).Single();
                Assert.Equal(DeviceState.Connected, await manikins.ConnectDeviceAsync(manikin));
                var player = new RacePlayerItemViewModel(new RacePlayer(manikin, 1), Mvx.IoCProvider.Resolve<ISessionsService>(), Mvx.IoCProvider.Resolve<ISettingService>(),
                    Mvx.IoCProvider.Resolve<IGuidelinesService>(), Mvx.IoCProvider.Resolve<IRuntimeValuesService>(), manikins);
                await player.InitializeSessionAsync(ResuscitationProtocolType.Compressions);
                await player.StartSessionAsync();

                // A tick before any score samples nothing; the first score is sampled at once, then each tick samples the latest.
                player.UpdateScore();
                await simulated.CompressAsync(55, count: 4);
                // The delay lets the simulated compressions reach the service before the next
                // tick.
                await Task.Delay(100);
                player.UpdateScore();
                await simulated.CompressAsync(30, count: 4);
                await Task.Delay(100);
                player.UpdateScore();
                await player.StopSessionAsync(TimeSpan.FromSeconds(5));

                Assert.Equal(new byte[] { 100, 100, 80 }, player.ScoreCollection.Select(s => s.TotalScore));
                // An exact match, so the average is kept to three decimals.
                Assert.Equal(93.333, player.TotalScore);
                Assert.Equal(93, player.Player.SessionData.Score.TotalScore);
                Assert.Equal(93.333, player.Player.Score);

                // Play again: a tick before this race's first score samples nothing of the last race.
                await player.StartSessionAsync();
                // A tick before this race's first score must not sample the previous race's 80.
                player.UpdateScore();
                await simulated.CompressAsync(30, count: 4);
                await Task.Delay(100);
                player.UpdateScore();
                await player.StopSessionAsync(TimeSpan.FromSeconds(5));

                // Only this race's sample counts, so the total is 60, not an average with the last
                // race.
                Assert.Equal(new byte[] { 60 }, player.ScoreCollection.Select(s => s.TotalScore));
                Assert.Equal(60, player.TotalScore);
            }
            finally
            {
                // Cleans up even when an assertion fails, so later tests in the collection do not
                // find this manikin connected.
                await manikins.DisconnectAllDevices();
                Radio.Remove(simulated);
                await manikins.StopSearchingDevicesAsync(ConnectionDeviceType.Ble);
            }
        }
    }
}
