/*
 * Maps one training session to a SQLite row. Plain properties become columns, while each complex
 * model is kept out of the table and stored through a paired string property that holds its JSON.
 * Each getter serializes the current model on read, and each setter deserializes on write. A
 * setter leaves the model untouched when the text is blank or fails to parse. Chart data uses
 * explicit serializer settings. The rate and compression charts rewrite interface type names to
 * concrete path types when written, and read them back through dedicated converters.
 */
using System;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using Newtonsoft.Json;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Enums;
using Zalrevel.Ble.ServiceDefinitions.Session;
using SkillReporter.Core.Models.Training;
using System.Collections.Generic;
using SkillReporter.Core.Infrastructure.JsonConverters;
using System.Linq;

namespace SkillReporter.Core.Models.DbEntity
{
    /// <summary>
    /// The table name is the class name itself, so renaming the class changes which table rows are
    /// read from and written to.
    /// </summary>
    [SQLite.Table(nameof(TraningSessionDbEntity))]
    public class TraningSessionDbEntity : BaseDbEntity
    {
        public string UserId { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// sqlite-net stores these enum columns as their integer values, so changing enum member
        /// values changes what stored rows mean.
        /// </summary>
        public ResuscitationProtocolType Protocol { get; set; }
        public ChestCompressionTargetType ChestCompressionTarget { get; set; }
        public CprType CprType { get; set; }
        public GuidelineType Guideline { get; set; }

        /// <summary>
        /// These timestamps are plain DateTime columns, and the entity does not convert them
        /// between time zones.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime FirstEventStartTime { get; set; }
        public DateTime FirstCompressionTime { get; set; }

        public bool IsHandPositionAvailable { get; set; }
        public bool HasHandPositionFeedbackTurnOn { get; set; }
        public bool HasTooDeepCompressionsTurnOn { get; set; }

        /// <summary>
        /// Ignored by SQLite, so the value reaches the database only through DeviceInfoJson.
        /// </summary>
        [SQLite.Ignore]
        public DeviceInfo DeviceInfo { get; set; }

        public string DeviceInfoJson
        {
            // Serializes with default Json.NET settings on every read, so a null DeviceInfo is
            // stored as the text null.
            get => JsonConvert.SerializeObject(DeviceInfo);
            set
            {
                // Blank or whitespace text returns early, leaving DeviceInfo as it was rather than
                // clearing it.
                if (string.IsNullOrWhiteSpace(value))
                    return;

                // Any deserialization error is swallowed, so a malformed stored value leaves
                // DeviceInfo unchanged and the row still loads.
                try
                {
                    DeviceInfo = JsonConvert.DeserializeObject<DeviceInfo>(value);
                }
                catch (Exception)
                {
                   
                }
            }
        }

        /// <summary>
        /// Ignored by SQLite, so CprDataJson carries it to and from the table.
        /// </summary>
        [SQLite.Ignore]
        public CurrentCprDataModel CprData { get; set; }

        public string CprDataJson
        {
            get => JsonConvert.SerializeObject(CprData);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // Follows the DeviceInfoJson pattern: non-blank text replaces CprData, the
                    // text null sets it to null, and bad JSON keeps the previous value.
                    CprData = JsonConvert.DeserializeObject<CurrentCprDataModel>(value);
                }
                catch (Exception)
                {
                }
            }
        }

        [SQLite.Ignore]
        public SessionStatisticModel SessionStatistic { get; set; }

        public string SessionStatisticJson
        {
            get => JsonConvert.SerializeObject(SessionStatistic);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // SessionStatistic is restored only from text that parses; otherwise the
                    // current model stays.
                    SessionStatistic = JsonConvert.DeserializeObject<SessionStatisticModel>(value);
                }
                catch (Exception)
                {
                }
            }
        }

        [SQLite.Ignore]
        public LimitsSettingsModel Limits { get; set; }

        public string LimitsJson
        {
            get => JsonConvert.SerializeObject(Limits);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // Limits is replaced only when non-blank text parses successfully.
                    Limits = JsonConvert.DeserializeObject<LimitsSettingsModel>(value);
                }
                catch (Exception)
                {
                }
            }
        }

        [SQLite.Ignore]
        public Scoring Score { get; set; }

        public string ScoreJson
        {
            get => JsonConvert.SerializeObject(Score);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // The bare catch behaves like the catch (Exception) blocks above, so a failed
                    // parse leaves Score as it was.
                    Score = JsonConvert.DeserializeObject<Scoring>(value);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public AdditionalScoring AdditionalScoring { get; set; }

        public string AdditionalScoringJson
        {
            get => JsonConvert.SerializeObject(AdditionalScoring);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // AdditionalScoring is replaced only when the text parses.
                    AdditionalScoring = JsonConvert.DeserializeObject<AdditionalScoring>(value);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public EpisodeDuration EpisodeDuration { get; set; }

        /// <summary>
        /// The column is named EpisodeJson rather than after the EpisodeDuration property it
        /// stores, so the two names differ in the schema.
        /// </summary>
        public string EpisodeJson
        {
            get => JsonConvert.SerializeObject(EpisodeDuration);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    EpisodeDuration = JsonConvert.DeserializeObject<EpisodeDuration>(value);
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Each event list is kept as one whole JSON array in a single text column.
        /// </summary>
        [SQLite.Ignore]
        public IList<CompressionEventModel> CompressionData { get; set; }

        public string CompressionDataJson
        {
            get => JsonConvert.SerializeObject(CompressionData);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // Json.NET fills the IList target with a List of CompressionEventModel, and
                    // the text null leaves CompressionData null.
                    CompressionData = JsonConvert.DeserializeObject<IList<CompressionEventModel>>(value);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public IList<VentilationEventModel> VentilationData { get; set; }

        public string VentilationDataJson
        {
            get => JsonConvert.SerializeObject(VentilationData);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    VentilationData = JsonConvert.DeserializeObject<IList<VentilationEventModel>>(value);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public IList<InactivityModel> VentilationInactivityData { get; set; }

        /// <summary>
        /// Ventilation and compression inactivity share the InactivityModel element type but are
        /// stored in separate columns.
        /// </summary>
        public string VentilationInactivityDataJson
        {
            get => JsonConvert.SerializeObject(VentilationInactivityData);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    VentilationInactivityData = JsonConvert.DeserializeObject<IList<InactivityModel>>(value);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public IList<InactivityModel> CompressionInactivityData { get; set; }

        public string CompressionInactivityDataJson
        {
            get => JsonConvert.SerializeObject(CompressionInactivityData);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // CompressionInactivityData is replaced only on a successful parse.
                    CompressionInactivityData = JsonConvert.DeserializeObject<IList<InactivityModel>>(value);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public IList<ShockEventModel> ShockData { get; set; }

        public string ShockDataJson
        {
            get => JsonConvert.SerializeObject(ShockData);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // A failed parse keeps the previous ShockData list.
                    ShockData = JsonConvert.DeserializeObject<IList<ShockEventModel>>(value);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public AsyncSafeChartData CompressionsChartDataToDraw { get; set; }

        /// <summary>
        /// Stored in a column separate from CompressionsChartRowData, although both hold
        /// AsyncSafeChartData in the same format.
        /// </summary>
        public string CompressionsChartDataToDrawJson
        {
            // Serializes with declared type AsyncSafeChartData and the default settings. It then
            // replaces every IChartPath name written as the full type name, a comma and the
            // assembly's simple name with the matching CompressionPathModel name. Any IChartPath
            // type name embedded in the JSON therefore points at the concrete path class. For an
            // assembly full name "X, Version=..., Culture=...", the simple name is X.
            get => JsonConvert.SerializeObject(CompressionsChartDataToDraw, typeof(AsyncSafeChartData), JsonSerializationSettings.DefaultJsonSettings)
                .Replace($"{typeof(IChartPath).FullName}, {typeof(IChartPath).Assembly.FullName.Split(',').First()}", $"{typeof(CompressionPathModel).FullName}, {typeof(CompressionPathModel).Assembly.FullName.Split(',').First()}");
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // Reads use the settings exposed as JsonSettingsAllNameHandling, not the
                    // default settings used for writing.
                    var settings = JsonSerializationSettings.JsonSettingsAllNameHandling;
                    
                    // Clearing the converter list first leaves the compressions converter as the
                    // only one on these settings for this deserialization.
                    settings.Converters.Clear();
                    settings.Converters.Add(new AsyncSafeCompressionsChartDataJsonConverter());

                    // A blank value or any failure leaves the previous chart in place.
                    CompressionsChartDataToDraw = JsonConvert.DeserializeObject<AsyncSafeChartData>(value, settings);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public AsyncSafeChartData CompressionsChartRowData { get; set; }

        public string CompressionsChartRowDataJson
        {
            get => JsonConvert.SerializeObject(CompressionsChartRowData, typeof(AsyncSafeChartData), JsonSerializationSettings.DefaultJsonSettings)
                .Replace($"{typeof(IChartPath).FullName}, {typeof(IChartPath).Assembly.FullName.Split(',').First()}", $"{typeof(CompressionPathModel).FullName}, {typeof(CompressionPathModel).Assembly.FullName.Split(',').First()}");
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // Uses the same settings and converter as CompressionsChartDataToDrawJson, so
                    // both columns must keep the same JSON shape.
                    var settings = JsonSerializationSettings.JsonSettingsAllNameHandling;
                    settings.Converters.Clear();
                    settings.Converters.Add(new AsyncSafeCompressionsChartDataJsonConverter());

                    // Whatever the converter builds becomes CompressionsChartRowData, and an
                    // exception keeps the old value.
                    CompressionsChartRowData = JsonConvert.DeserializeObject<AsyncSafeChartData>(value, settings);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public AxisData PausesAxisData { get; set; }

        public string PausesAxisDataJson
        {
            // Axis data is written and read with the default settings alone, with no type-name
            // rewriting and no custom converter.
            get => JsonConvert.SerializeObject(PausesAxisData, typeof(AxisData), JsonSerializationSettings.DefaultJsonSettings);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // Reading uses the same default settings as writing, so the round trip is
                    // symmetric.
                    PausesAxisData = JsonConvert.DeserializeObject<AxisData>(value, JsonSerializationSettings.DefaultJsonSettings);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public AxisData HandPositionAxisData { get; set; }

        public string HandPositionAxisDataJson
        {
            get => JsonConvert.SerializeObject(HandPositionAxisData, typeof(AxisData), JsonSerializationSettings.DefaultJsonSettings);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // A parse failure keeps the previous hand-position axis data.
                    HandPositionAxisData = JsonConvert.DeserializeObject<AxisData>(value, JsonSerializationSettings.DefaultJsonSettings);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public AsyncSafeChartData CompressionRateChartData { get; set; }
        
        public string CompressionRateChartDataJson
        {
            // Works like the compression charts, but the interface type name is rewritten to
            // RatePathModel, which pairs with the rate converter used when reading.
            get => JsonConvert.SerializeObject(CompressionRateChartData, typeof(AsyncSafeChartData), JsonSerializationSettings.DefaultJsonSettings)
                .Replace($"{typeof(IChartPath).FullName}, {typeof(IChartPath).Assembly.FullName.Split(',').First()}", $"{typeof(RatePathModel).FullName}, {typeof(RatePathModel).Assembly.FullName.Split(',').First()}");
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    var settings = JsonSerializationSettings.JsonSettingsAllNameHandling;
                    settings.Converters.Clear();
                    settings.Converters.Add(new AsyncSafeRateDataJsonConverter());

                    // CompressionRateChartData is assigned the converter's result, and a throw
                    // leaves it unchanged.
                    CompressionRateChartData = JsonConvert.DeserializeObject<AsyncSafeChartData>(value, settings);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public ChartData VentilationsChartData { get; set; }

        public string VentilationsChartDataJson
        {
            // Ventilations use the base ChartData type with default settings in both directions,
            // with no type-name rewriting, unlike the rate charts.
            get => JsonConvert.SerializeObject(VentilationsChartData, typeof(ChartData), JsonSerializationSettings.DefaultJsonSettings);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    VentilationsChartData = JsonConvert.DeserializeObject<ChartData>(value, JsonSerializationSettings.DefaultJsonSettings);
                }
                catch
                {
                }
            }
        }

        [SQLite.Ignore]
        public AsyncSafeChartData VentilationRateChartData { get; set; }

        public string VentilationRateChartDataJson
        {
            // Writes the same way as CompressionRateChartDataJson, rewriting IChartPath to
            // RatePathModel.
            get => JsonConvert.SerializeObject(VentilationRateChartData, typeof(AsyncSafeChartData), JsonSerializationSettings.DefaultJsonSettings)
                .Replace($"{typeof(IChartPath).FullName}, {typeof(IChartPath).Assembly.FullName.Split(',').First()}", $"{typeof(RatePathModel).FullName}, {typeof(RatePathModel).Assembly.FullName.Split(',').First()}");
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    var settings = JsonSerializationSettings.JsonSettingsAllNameHandling;
                    settings.Converters.Clear();
                    // Only the rate converter remains on the settings for this read, and errors
                    // keep the previous chart.
                    settings.Converters.Add(new AsyncSafeRateDataJsonConverter());

                    VentilationRateChartData = JsonConvert.DeserializeObject<AsyncSafeChartData>(value, settings);
                }
                catch
                {
                }
            }
        }
    }
}
