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
        /// The manikin starts with its family's depth (50-60 mm, an infant 35-45 mm), 30 compressions a cycle and a 60 %
        /// single-rescuer flow-time target.
        /// Resusci firmware: SRFAC lowers the depth to 40 mm except for Baby, Custom writes the family's settings.
        /// Little firmware keeps its depth; Anne is left alone, Junior's flow target is 60 % under ERC (else 70 %),
        /// ERC gives Junior and Baby 15 compressions a cycle.
        /// </summary>
        [Theory]
        [InlineData(ZalrevelDeviceType.ResusciAnneQcpr, GuidelineType.Aha, 50, 60, 30, 60)]
        [InlineData(ZalrevelDeviceType.ResusciAnneQcpr, GuidelineType.Srfac, 40, 60, 30, 60)]
        [InlineData(ZalrevelDeviceType.ResusciBaby, GuidelineType.Srfac, 35, 45, 30, 60)]
        [InlineData(ZalrevelDeviceType.ResusciBaby, GuidelineType.Custom, 35, 45, 30, 60)]
        [InlineData(ZalrevelDeviceType.LittleAnne, GuidelineType.Erc, 50, 60, 30, 60)]
        [InlineData(ZalrevelDeviceType.LittleJunior, GuidelineType.Aha, 50, 60, 30, 70)]
        [InlineData(ZalrevelDeviceType.LittleJunior, GuidelineType.Erc, 50, 60, 15, 60)]
        [InlineData(ZalrevelDeviceType.LittleBaby, GuidelineType.Erc, 35, 45, 15, 70)]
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

        /// <summary>ERC takes the manikin's official guideline as its template, so after SRFAC (40-60 mm) an adult gets ERC's 50-60 mm.</summary>
        [Fact]
        public async Task ERCAfterAnotherGuidelineWritesItsOwnLimits()
        {
            var manikin = await ConnectedAsync(ZalrevelDeviceType.ResusciAnneQcpr);

            await guidelines.SetGuidelineAsync(manikin, GuidelineType.Srfac);
            await guidelines.SetGuidelineAsync(manikin, GuidelineType.Erc);
            var limits = await guidelines.GetLimitsAsync(manikin);

            Assert.Equal((50, 60), (limits.CompressionLimits.LowerLimit, limits.CompressionLimits.UpperLimit));
        }

        /// <summary>
        /// After a session the statistics and score are read from the manikin, which got 2 compressions in range, one
        /// too shallow (40 mm) and one too deep (65 mm) at 130/min with incomplete release and the hands misplaced
        /// (compression score 70); the compression/release ratio comes from the recorded events. Hand position is read
        /// only where the manikin offers it, ventilations only for a protocol with ventilations: one ventilation each
        /// in range, too much and too little (ventilation score 68).
        /// </summary>
        [Theory]
        [InlineData(ResuscitationProtocolType.Compressions, false, new int[0], 0, 0, 0, 0, 70)]
        [InlineData(ResuscitationProtocolType.CPR, true, new[] { 500, 700, 300 }, 75, 1, 1, 1, 69)]
        public async Task ASessionsStatisticsAndScoreAreReadFromTheManikin(ResuscitationProtocolType protocol, bool handPosition, int[] ventilations,
            int handPositionPercent, int goodVentilations, int highVentilations, int lowVentilations, int totalScore)
        {
            var manikin = await ConnectedAsync(ZalrevelDeviceType.ResusciAnneQcpr);
            var session = new TraningSessionDataModel
            {
                Manikin = manikin,
                Protocol = protocol,
                IsHandPositionAvailable = handPosition,
                Limits = await guidelines.GetLimitsAsync(manikin),
                CompressionData = new List<CompressionEventModel>
                {
                    new CompressionEventModel { StartTime = 0, TimeToPeak = 150, TimeToStop = 375 },
                    new CompressionEventModel { StartTime = 545, TimeToPeak = 150, TimeToStop = 375 },
                },
            };

            await manikin.StartSessionAsync(false);
            await simulated.CompressAsync(depthInMm: 55, ratePerMinute: 110, count: 2);
            await simulated.CompressAsync(depthInMm: 40, ratePerMinute: 110);
            await simulated.CompressAsync(depthInMm: 65, ratePerMinute: 130, incompleteRelease: true, incorrectHandPosition: true);
            foreach (var volume in ventilations)
                await simulated.VentilateAsync((ushort)volume, inflationTimeInMs: 100);
            await manikin.StopSessionAsync(false);
            await SessionHelper.UpdatedScoreStatisticDataAsync(session, TimeSpan.FromSeconds(3), DateTime.Now, ConnectionDeviceType.Ble, false);

            var compression = session.SessionStatistic.SummaryStatisticCompression;
            var ventilation = session.SessionStatistic.SummaryStatisticVentilation;
            Assert.True(session.IsUpdatedResult);
            Assert.Equal((50, 25, 25, 75), (compression.CompressionGoodDepthPercent, compression.CompressionToShallowPercent, compression.CompressionToDeepPercent, compression.CompressionGoodReleasePercent));
            Assert.Equal(53, compression.CompressionMeanDepth);
            Assert.Equal((115, 75, 25, 0), (compression.CompressionRate, compression.AdequateCompressionRatePercentage, compression.CompressionRateToFastPercent, compression.CompressionRateToSlowPercent));
            Assert.Equal(0.4 / 0.6, compression.CompressionDecompressionRatio, 6);
            Assert.Same(session.Limits.CompressionLimits, compression.CompressionLimits);
            Assert.Equal(handPositionPercent, compression.HandPositionGoodPercent);
            Assert.Equal((ventilations.Length, goodVentilations, highVentilations, lowVentilations),
                (ventilation.VentilationsTotalCount, ventilation.VentilationGoodCount, ventilation.VentilationHighCount, ventilation.VentilationLowCount));
            Assert.Equal((totalScore, 70), (session.Score.TotalScore, session.Score.CompressionScore));
        }
    }
}
