using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkillReporter.Core.Models.Charts;
using Zalrevel.Life.Charts;

namespace SkillReporter.Core.Infrastructure.JsonConverters
{
    /// <summary>
    /// A chart path is a sorted list of points keyed by time; as JSON it is an object with its
    /// flags and a "Points" array, so the flags survive the round trip.
    /// </summary>
    public class CompressionPathModelJsonConverter : JsonConverter<CompressionPathModel>
    {
        /// <summary>
        /// Points go through PointSerializer, not the serializer passed in, so outer settings never
        /// reach them.
        /// </summary>
        public override void WriteJson(JsonWriter writer, CompressionPathModel value, JsonSerializer serializer)
        {
            new JObject
            {
                // Keys are the property names, the same ones ReadJson looks up.
                [nameof(CompressionPathModel.IsGood)] = value.IsGood,
                [nameof(CompressionPathModel.IsCompression)] = value.IsCompression,
                ["Points"] = JArray.FromObject(value.Values, PointSerializer)
            }.WriteTo(writer);
        }

        public override CompressionPathModel ReadJson(JsonReader reader, Type objectType, CompressionPathModel existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            // IsGood goes through the constructor and IsCompression is set after; a missing key
            // reads as false.
            var path = new CompressionPathModel(json.Value<bool>(nameof(CompressionPathModel.IsGood))) { IsCompression = json.Value<bool>(nameof(CompressionPathModel.IsCompression)) };
            // A missing "Points" key gives an empty path.
            foreach (var point in json["Points"] ?? new JArray())
                path.Add(point.ToObject<CompressionPointModel>(PointSerializer));
            return path;
        }

        /// <summary>
        /// Points are plain classes, written and read without type names.
        /// </summary>
        internal static readonly JsonSerializer PointSerializer = JsonSerializer.Create();
    }

    /// <summary>
    /// Same layout as the compression path, without IsCompression.
    /// </summary>
    public class RatePathModelJsonConverter : JsonConverter<RatePathModel>
    {
        public override void WriteJson(JsonWriter writer, RatePathModel value, JsonSerializer serializer)
        {
            new JObject
            {
                [nameof(RatePathModel.IsGood)] = value.IsGood,
                ["Points"] = JArray.FromObject(value.Values, CompressionPathModelJsonConverter.PointSerializer)
            }.WriteTo(writer);
        }

        public override RatePathModel ReadJson(JsonReader reader, Type objectType, RatePathModel existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            // No constructor argument here; IsGood is set as a property.
            var path = new RatePathModel { IsGood = json.Value<bool>(nameof(RatePathModel.IsGood)) };
            // A missing "Points" key gives an empty path.
            foreach (var point in json["Points"] ?? new JArray())
                path.Add(point.ToObject<ChartPoint>(CompressionPathModelJsonConverter.PointSerializer));
            return path;
        }
    }
}
