/*
 * Captures the application locale, device language and country at construction, using the provider
 * from LocaleInformationService. City and geographic location are left for callers to set.
 */
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;
using JsonEvents.CPREvents.ClientSpecificClass.LocaleInformation;
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class Locale
    {
        readonly ILocaleInformation _localeInformation = LocaleInformationService.Create();

        public Locale() {
            ApplicationLocale = _localeInformation.GetApplicationLocale();
            Language = _localeInformation.GetDeviceLanguage();
            Country = _localeInformation.GetCountry();
        }

        [JsonProperty("application_locale")]
        public string ApplicationLocale { get; set; }

        /// <summary>
        /// Language is written under the key system_locale.
        /// </summary>
        [JsonProperty("system_locale")]
        public string Language { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Not set by the constructor and not null-ignored, so it appears as null unless assigned;
        /// geographic_location behaves the same way.
        /// </summary>
        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("geographic_location")]
        public string GeoGraphicLocation { get; set; }
    }
}
