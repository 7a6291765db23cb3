/*
 * Android locale source. The app locale is the language of the Java default locale, while device
 * language and country come from the system resources' configuration locale. Each value is read
 * fresh on every call.
 */
namespace JsonEvents.CPREvents.ClientSpecificClass.LocaleInformation
{
    public class LocaleInformation : BaseLocaleInformation
    {
        public override string GetApplicationLocale()
        {
            return Java.Util.Locale.Default.Language;
        }

        public override string GetDeviceLanguage()
        {
            return Android.Content.Res.Resources.System.Configuration.Locale.Language;
        }

        public override string GetCountry()
        {
            return Android.Content.Res.Resources.System.Configuration.Locale.Country;
        }
    }
}
