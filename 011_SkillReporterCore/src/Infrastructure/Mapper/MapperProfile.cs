/*
 * Registers the AutoMapper conversions this program uses. They run between training session models
 * and their database entity, a flat parsing model and nested session statistics, a score record
 * from the BLE session definitions and the app's Scoring type, and configuration and user settings
 * models and their database entities. Every map is followed by ReverseMap, so each pair can be
 * converted in both directions. Maps without ForMember rely on AutoMapper matching members by
 * name, so renaming a property on one side silently stops it from being copied.
 */
using System.Linq;
using AutoMapper;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.DbEntity;
using SkillReporter.Core.Models.Parsing;
using SkillReporter.Core.Models.Settings;
using SkillReporter.Core.Models.Training;
using Zalrevel.Ble.ServiceDefinitions.Session;
using SkillReporter.Core.Models;

namespace SkillReporter.Core.Infrastructure.Mapper
{
    /// <summary>
    /// Holds no state of its own. AutoMapper finds its maps once the profile is added to a mapper
    /// configuration, and every map the program needs is registered in the constructor.
    /// </summary>
    public class MapperProfile : Profile
    {
        /// <summary>
        /// AutoMapper runs this constructor when the profile is loaded. The score map pairs each
        /// TipsScore field with a Scoring field whose name is shortened, such as Compression to
        /// Comp and Ventilation to Vent. A name that matches neither side's convention must get its
        /// own ForMember line or it stays unset.
        /// </summary>
        public MapperProfile()
        {
            //traningSessionModel
            CreateMap<TraningSessionDataModel, TraningSessionDbEntity>()
                .ReverseMap();
            // Flattens one session into a report row. Nested statistics are read through
            // SessionStatistic, counts come from the Count of the compression and ventilation
            // lists, and Protocol and Guideline pass through the ToResources extension.
            // AveragePause is total pause seconds divided by the number of pauses: a 12 second
            // total over 3 pauses gives 4. When there are 0 pauses it gives 0 rather than dividing
            // by zero. LongestPause is also given in seconds. In the reverse direction, computed
            // values such as AveragePause and the converted algorithm and guideline have no source
            // member to write back into.
            CreateMap<TraningSessionDataModel, TraningSessionParsingModel>()
                .ForMember(dest => dest.Manikin, opt => opt.MapFrom(src => src.DeviceInfo.ManikinName))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Title))
                .ForMember(dest => dest.Algorithm, opt => opt.MapFrom(src => src.Protocol.ToResources()))
                .ForMember(dest => dest.Guideline, opt => opt.MapFrom(src => src.Guideline.ToResources()))
                .ForMember(dest => dest.Duration, opt => opt.MapFrom(src => src.Duration))
                .ForMember(dest => dest.Created, opt => opt.MapFrom(src => src.CreatedAt))
                .ForMember(dest => dest.TotalScore, opt => opt.MapFrom(src => src.CurrentScore))
                .ForMember(dest => dest.CompressionScore, opt => opt.MapFrom(src => src.Score.CompressionScore))
                .ForMember(dest => dest.NumberOfCompressions, opt => opt.MapFrom(src => src.CompressionData.Count))
                .ForMember(dest => dest.CompressionDecompressionRatio, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticCompression.CompressionDecompressionRatio))
                .ForMember(dest => dest.AverageDepth, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticCompression.CompressionMeanDepth))
                .ForMember(dest => dest.CompressionRelease, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticCompression.CompressionGoodReleasePercent))
                .ForMember(dest => dest.CompressionDepth, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticCompression.CompressionGoodDepthPercent))
                .ForMember(dest => dest.AverageCompressionRate, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticCompression.CompressionRate))
                .ForMember(dest => dest.HandPosition, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticCompression.HandPositionGoodPercent))
                .ForMember(dest => dest.VentilationScore, opt => opt.MapFrom(src => src.Score.VentilationScore))
                .ForMember(dest => dest.NumberOfVentilations, opt => opt.MapFrom(src => src.VentilationData.Count))
                .ForMember(dest => dest.AverageVentilationVolume, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticVentilation.AverageVentilationVolume))
                .ForMember(dest => dest.AverageInspiratoryTime, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticVentilation.AverageInspiratoryTime))
                .ForMember(dest => dest.ChestCompressionFraction, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticChestCompressionFraction.CompressionFractionPercent))
                .ForMember(dest => dest.TotalPauses, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticChestCompressionFraction.NumberOfPauses))
                .ForMember(dest => dest.AveragePause, opt => opt.MapFrom(src => (src.SessionStatistic.SummaryStatisticChestCompressionFraction.NumberOfPauses == 0 ? 0 : src.SessionStatistic.SummaryStatisticChestCompressionFraction.PauseDuration.TotalSeconds / src.SessionStatistic.SummaryStatisticChestCompressionFraction.NumberOfPauses)))
                .ForMember(dest => dest.LongestPause, opt => opt.MapFrom(src => src.SessionStatistic.SummaryStatisticChestCompressionFraction.LongestPauseDuration.TotalSeconds))
                .ReverseMap();

            //TipsScore
            CreateMap<TipsScore, Scoring>()
                .ForMember(dest => dest.CompRateLowScoreReduction, opt => opt.MapFrom(src => src.CompressionRateLowScoreReduction))
                .ForMember(dest => dest.VentCyclesScoreReduction, opt => opt.MapFrom(src => src.VentilationCyclesScoreReduction))
                .ForMember(dest => dest.VentRateHighScoreReduction, opt => opt.MapFrom(src => src.VentilationRateHighScoreReduction))
                .ForMember(dest => dest.VentRateLowScoreReduction, opt => opt.MapFrom(src => src.VentilationRateLowScoreReduction))
                .ForMember(dest => dest.VentExcessiveScoreReduction, opt => opt.MapFrom(src => src.VentilationExcessiveScoreReduction))
                .ForMember(dest => dest.VentShallowScoreReduction, opt => opt.MapFrom(src => src.VentilationShallowScoreReduction))
                .ForMember(dest => dest.VentilationScore, opt => opt.MapFrom(src => src.VentilationScore))
                .ForMember(dest => dest.CompCyclesScoreReduction, opt => opt.MapFrom(src => src.CompressionCyclesScoreReduction))
                .ForMember(dest => dest.CompHandPosScoreReduction, opt => opt.MapFrom(src => src.CompressionHandPositionScoreReduction))
                .ForMember(dest => dest.CompRateHighScoreReduction, opt => opt.MapFrom(src => src.CompressionRateHighScoreReduction))
                .ForMember(dest => dest.PreVentsTooManyScoreReduction, opt => opt.MapFrom(src => src.VentilationTooManyPreVentsScoreReduction))
                .ForMember(dest => dest.CompDepthStrokeLengthScoreReduction, opt => opt.MapFrom(src => src.CompressionDepthStrokeReleaseScoreReduction))
                .ForMember(dest => dest.CompDeepDepthScoreReduction, opt => opt.MapFrom(src => src.CompressionDeepDepthScoreReduction))
                .ForMember(dest => dest.CompDepthScoreReduction, opt => opt.MapFrom(src => src.CompressionDepthScoreReduction))
                .ForMember(dest => dest.CompReleaseReductionScore, opt => opt.MapFrom(src => src.CompressionReleaseScoreReduction))
                .ForMember(dest => dest.FlowFractionScoreReduction, opt => opt.MapFrom(src => src.FlowFractionScoreReduction))
                .ForMember(dest => dest.CompressionScore, opt => opt.MapFrom(src => src.CompressionScore))
                .ForMember(dest => dest.TotalScore, opt => opt.MapFrom(src => src.TotalScore))
                .ForMember(dest => dest.PreVentsTooFewScoreReduction, opt => opt.MapFrom(src => src.VentilationTooFewPreVentsScoreReduction))
                .ReverseMap();
            
            // Configuration models are copied to and from their database entity purely by matching
            // member names.
            CreateMap<AppConfigurationDataModel, AppConfigurationDbEntity>()
                .ReverseMap();

            // User settings are mapped to and from their database entity by name matching. Any
            // member named differently on the two sides is left at its default.
            CreateMap<UserSettingModel, UserSettingDbEntity>()
               .ReverseMap();
        }
    }
}
