using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkillReporter.Core.Models.Charts;
using Zalrevel.Life.Charts.Abstractions;

namespace SkillReporter.Core.Infrastructure.JsonConverters
{
    /// <summary>
    /// Reads chart data whose paths are all of one path model; areas and points are read with the
    /// serializer's own settings. Writing is left to the serializer, so the list names are matched
    /// in any case (after sign-in JsonConvert's defaults write them camel-cased).
    /// </summary>
    public abstract class AsyncSafeChartDataJsonConverter<TPath> : JsonConverter<AsyncSafeChartData>
        where TPath : IChartPath
    {
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, AsyncSafeChartData value, JsonSerializer serializer) => throw new NotSupportedException();

        public override AsyncSafeChartData ReadJson(JsonReader reader, Type objectType, AsyncSafeChartData existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var json = JObject.Load(reader);
            var data = new AsyncSafeChartData();

            foreach (var area in Items(json.GetValue(nameof(AsyncSafeChartData.Areas), StringComparison.OrdinalIgnoreCase)))
                data.Areas.Add(area.ToObject<IChartArea>(serializer));
            foreach (var point in Items(json.GetValue(nameof(AsyncSafeChartData.Points), StringComparison.OrdinalIgnoreCase)))
                data.Points.Add(point.ToObject<IChartPoint>(serializer));
            foreach (var path in Items(json.GetValue(nameof(AsyncSafeChartData.Paths), StringComparison.OrdinalIgnoreCase)))
                data.Paths.Add(path.ToObject<TPath>(serializer));

            return data;
        }

        /// <summary>
        /// A list written with its type name is an object holding the items under "$values".
        /// </summary>
        private static IEnumerable<JToken> Items(JToken list) => (list is JObject typed ? typed["$values"] : list) ?? new JArray();
    }

    public class AsyncSafeCompressionsChartDataJsonConverter : AsyncSafeChartDataJsonConverter<CompressionPathModel>
    {
    }

    public class AsyncSafeRateDataJsonConverter : AsyncSafeChartDataJsonConverter<RatePathModel>
    {
    }
}
