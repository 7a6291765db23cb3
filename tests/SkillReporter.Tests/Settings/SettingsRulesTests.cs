using System;
using System.Globalization;
using System.Threading.Tasks;
using MvvmCross;
using SkillReporter.Core.Converters;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Tests.Core;
using Xunit;

namespace SkillReporter.Tests.Settings
{
    /// <summary>The settings screen's rules: each guideline's settings per manikin family, saving, and depths in the chosen units.</summary>
    [Collection(AppCollection.Name)]
    public class SettingsRulesTests : IDisposable
    {
        /// <summary>
        /// This setting service is shared with other tests, which is why Dispose resets it.
        /// </summary>
        private readonly ISettingService settings = Mvx.IoCProvider.Resolve<ISettingService>();

        // The other tests expect the defaults (AHA, single rescuer).
        public void Dispose() => settings.SetUserSetting(null);

        private static async Task<SettingsViewModel> OpenedAsync()
        {
            // IoCConstruct fills the constructor's dependencies from the container.
            var viewModel = (SettingsViewModel)Mvx.IoCProvider.IoCConstruct(typeof(SettingsViewModel));
            await viewModel.Initialize();
            return viewModel;
        }

        /// <summary>
        /// Depths (mm) and CPR ratios per family: SRFAC lowers the adult and child depth to 40 mm; two rescuers give children and
        /// babies 15:2, except that ERC gives them 15:2 always (and turns initial ventilations on).
        /// </summary>
        [Theory]
        [InlineData(GuidelineType.Aha, ChestCompressionTargetType.SingleRescuer, 50, CprType.To30_2, 50, CprType.To30_2, CprType.To30_2, false)]
        [InlineData(GuidelineType.Aha, ChestCompressionTargetType.TwoRescuers, 50, CprType.To30_2, 50, CprType.To15_2, CprType.To15_2, false)]
        [InlineData(GuidelineType.Erc, ChestCompressionTargetType.SingleRescuer, 50, CprType.To30_2, 50, CprType.To15_2, CprType.To15_2, true)]
        [InlineData(GuidelineType.Srfac, ChestCompressionTargetType.SingleRescuer, 40, CprType.To30_2, 40, CprType.To30_2, CprType.To30_2, false)]
        [InlineData(GuidelineType.Srfac, ChestCompressionTargetType.TwoRescuers, 40, CprType.To30_2, 40, CprType.To15_2, CprType.To15_2, false)]
        public async Task EachGuidelineGivesEachFamilyItsSettings(GuidelineType guideline, ChestCompressionTargetType target,
            double adultLowerDepth, CprType adultCpr, double childLowerDepth, CprType childCpr, CprType babyCpr, bool preVentilations)
        {
            var viewModel = await OpenedAsync();

            viewModel.SelectedChestCompressionTargetType = target;
            viewModel.SelectedGuideline = guideline;

            // The upper depth is 60 mm for adults and children under every guideline.
            Assert.Equal((adultLowerDepth, 60d, adultCpr), (viewModel.AdultCompressionDepthFrom, viewModel.AdultCompressionDepthTo, viewModel.AdultCprType));
            Assert.Equal((childLowerDepth, 60d, childCpr), (viewModel.ChildCompressionDepthFrom, viewModel.ChildCompressionDepthTo, viewModel.ChildCprType));
            // Babies stay at 35–45 mm under every guideline.
            Assert.Equal((35d, 45d, babyCpr), (viewModel.BabyCompressionDepthFrom, viewModel.BabyCompressionDepthTo, viewModel.BabyCprType));
            Assert.Equal(preVentilations, viewModel.HasPreVentilationTurnedOn);
            // Too-deep compressions are on for every guideline but AHA.
            Assert.Equal(guideline != GuidelineType.Aha, viewModel.AdultHasTooDeepCompressionsTurnOn);
        }

        [Fact]
        public async Task OnlyASavedChangeReachesTheSettingsAndTheNextChangeCountsAgain()
        {
            var viewModel = await OpenedAsync();
            viewModel.SelectedGuideline = GuidelineType.Custom;
            viewModel.AdultCompressionDepthTo = 58;
            Assert.True(viewModel.HasChanges);
            // Nothing is saved yet, so the setting keeps its default of 60.
            Assert.Equal(60, settings.AdultSetting.CompressionDepthTo);

            await viewModel.SaveDataCommand.ExecuteAsync();
            // This change comes after the save, so it must reach neither the settings nor be
            // forgotten by HasChanges.
            viewModel.BabyCompressionDepthFrom = 38;

            Assert.Equal((GuidelineType.Custom, 58d), (settings.Guideline, settings.AdultSetting.CompressionDepthTo));
            Assert.Equal(35, settings.BabySetting.CompressionDepthFrom);
            Assert.True(viewModel.HasChanges);
        }

        /// <summary>A depth in mm is shown in the chosen units (Default: the phone's, here not metric) and read back in mm.</summary>
        [Theory]
        [InlineData(DepthUnits.Millimeters, 52d, "52", 52d)]
        [InlineData(DepthUnits.Inches, 52d, "2.0", 50.8)]
        [InlineData(DepthUnits.Inches, 45d, "1.8", 45.72)]
        [InlineData(DepthUnits.Default, 60d, "2.4", 60.96)]
        public void ADepthIsShownInTheChosenUnits(DepthUnits units, double millimeters, string shown, double readBack)
        {
            var converter = new MmToDepthUnitsTwoWayConverter();
            settings.DepthUnits = units;

            // Inches are shown with one decimal: 52 mm / 25.4 = 2.047, shown as "2.0".
            Assert.Equal(shown, converter.Convert(millimeters, typeof(string), null, CultureInfo.InvariantCulture));
            // Reading back uses the shown value, so precision is lost: "2.0" × 25.4 = 50.8, and
            // "2.4" × 25.4 = 60.96 rather than 60.
            Assert.Equal(readBack, (double)converter.ConvertBack(shown, typeof(double), null, CultureInfo.InvariantCulture), 6);
        }
    }
}
