// Stand-in for Mono.Android's Java.Util.Locale, backed by .NET's CultureInfo.
using System.Globalization;

namespace Java.Util
{
    public class Locale
    {
        readonly CultureInfo _culture;

        public Locale(CultureInfo culture) { _culture = culture; }

        public static Locale Default => new Locale(Android.Phone.Locale);

        public string Language => _culture.TwoLetterISOLanguageName;

        public string Country => _culture.Name.Contains('-') ? new RegionInfo(_culture.Name).TwoLetterISORegionName : "";
    }
}
