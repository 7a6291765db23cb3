/*
 * Json.NET settings shared by Event.FromJson and the ToJson extension.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;

namespace JsonEvents.CPREvents.DataModel
{
    internal static class Converter
    {
        /// <summary>
        /// Does not read $id, $ref or $type metadata, keeps date-like strings as strings, and
        /// treats ISO dates without a zone as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
