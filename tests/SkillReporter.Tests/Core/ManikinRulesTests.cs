using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Simulation;
using MvvmCross;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Guidelines;
using Xunit;
using Zalrevel.Ble;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.ServiceDefinitions;

namespace SkillReporter.Tests.Core
{
    /// <summary>Rules Core applies to a connected (simulated) Bluetooth manikin, with the default (AHA, single rescuer) settings.</summary>
    [Collection(AppCollection.Name)]
    public class ManikinRulesTests : IAsyncLifetime
    {
        private readonly IGuidelinesService guidelines = Mvx.IoCProvider.Resolve<IGuidelinesService>();
        private SimulatedManikin simulated;

        public Task InitializeAsync() => Scanner.Instance.StartScanningAsync();

        public async Task DisposeAsync()
        {
            if (simulated != null) Radio.Remove(simulated);
            await Scanner.Instance.StopScanningAsync();
        }

        private async Task<ManikinDevice> ConnectedAsync(ZalrevelDeviceType type)
        {
            simulated = Radio.Add(new SimulatedManikin((byte)type, type.ToString(), $"SN-{Guid.NewGuid():N}"));
            var device = await Scanner.Instance.WaitForDeviceToAppearAsync(simulated.Address).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.True(await device.ConnectAsync());
            return new ManikinDevice(device);
        }

        /// <summary>
        /// The manikin starts with depth 50-60 mm, 30 compressions a cycle and a 60 % single-rescuer flow-time target.
        /// Resusci firmware: SRFAC lowers the depth to 40 mm except for Baby, Custom writes the family's settings.
        /// Little firmware keeps its depth; Anne is left alone, Junior's flow target is 60 % under ERC (else 70 %),
        /// ERC gives Junior and Baby 15 compressions a cycle.
        /// </summary>
        [Theory]
        [InlineData(ZalrevelDeviceType.ResusciAnneQcpr, GuidelineType.Aha, 50, 60, 30, 60)]
        [InlineData(ZalrevelDeviceType.ResusciAnneQcpr, GuidelineType.Srfac, 40, 60, 30, 60)]
        [InlineData(ZalrevelDeviceType.ResusciBaby, GuidelineType.Srfac, 50, 60, 30, 60)]
        [InlineData(ZalrevelDeviceType.ResusciBaby, GuidelineType.Custom, 35, 45, 30, 60)]
        [InlineData(ZalrevelDeviceType.LittleAnne, GuidelineType.Erc, 50, 60, 30, 60)]
        [InlineData(ZalrevelDeviceType.LittleJunior, GuidelineType.Aha, 50, 60, 30, 70)]
        [InlineData(ZalrevelDeviceType.LittleJunior, GuidelineType.Erc, 50, 60, 15, 60)]
        [InlineData(ZalrevelDeviceType.LittleBaby, GuidelineType.Erc, 50, 60, 15, 70)]
        public async Task TheGuidelineWrittenDependsOnTheManikinsFamilyAndFirmware(ZalrevelDeviceType type, GuidelineType guideline,
            int lowerDepth, int upperDepth, int compressionsPerCycle, int flowTimePercentage)
        {
            var manikin = await ConnectedAsync(type);

            await guidelines.SetGuidelineAsync(manikin, guideline);
            var limits = await guidelines.GetLimitsAsync(manikin);

            Assert.Equal((lowerDepth, upperDepth, 70), (limits.CompressionLimits.LowerLimit, limits.CompressionLimits.UpperLimit, limits.CompressionLimits.MaxLimit));
            Assert.Equal((100, 120, 220), (limits.CompressionRateLimits.LowerLimit, limits.CompressionRateLimits.UpperLimit, limits.CompressionRateLimits.MaxLimit));
            Assert.Equal(compressionsPerCycle, (await GuidelinesServiceDefinition.CompressionCount.ReadAsync(manikin.BleDevice)).NumberOfCompressionsPerCycleForSingleRescuerCpr);
            Assert.Equal(flowTimePercentage, (await GuidelinesServiceDefinition.CompressionInactivity.ReadAsync(manikin.BleDevice)).MinimumAcceptedFlowTimePercentageForSingleRescuerCpr);
        }

        /// <summary>
        /// After a session the statistics and score are read from the manikin, which scored 3 of 4 compressions at
        /// a good depth (one too shallow: 10 points off); the compression/release ratio comes from the recorded events.
        /// </summary>
        [Fact]
        public async Task ASessionsStatisticsAndScoreAreReadFromTheManikin()
        {
            var manikin = await ConnectedAsync(ZalrevelDeviceType.ResusciAnneQcpr);
            var session = new TraningSessionDataModel
            {
                Manikin = manikin,
                Protocol = ResuscitationProtocolType.Compressions,
                Limits = await guidelines.GetLimitsAsync(manikin),
                CompressionData = new List<CompressionEventModel>
                {
                    new CompressionEventModel { StartTime = 0, TimeToPeak = 150, TimeToStop = 375 },
                    new CompressionEventModel { StartTime = 545, TimeToPeak = 150, TimeToStop = 375 },
                },
            };

            await manikin.StartSessionAsync(false);
            await simulated.CompressAsync(depthInMm: 55, ratePerMinute: 110, count: 3);
            await simulated.CompressAsync(depthInMm: 40, ratePerMinute: 110);
            await manikin.StopSessionAsync(false);
            await SessionHelper.UpdatedScoreStatisticDataAsync(session, TimeSpan.FromSeconds(3), DateTime.Now, ConnectionDeviceType.Ble, false);

            var compression = session.SessionStatistic.SummaryStatisticCompression;
            Assert.True(session.IsUpdatedResult);
            Assert.Equal((75, 25, 0), (compression.CompressionGoodDepthPercent, compression.CompressionToShallowPercent, compression.CompressionToDeepPercent));
            Assert.Equal(51, compression.CompressionMeanDepth);
            Assert.Equal(110, compression.CompressionRate);
            Assert.Equal(0.4 / 0.6, compression.CompressionDecompressionRatio, 6);
            Assert.Same(session.Limits.CompressionLimits, compression.CompressionLimits);
            Assert.Equal((90, 90), (session.Score.TotalScore, session.Score.CompressionScore));
        }
    }
}
