/*
 * Abstract base that declares the three ILocaleInformation methods without bodies, so each
 * subclass must implement all three.
 */
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;

namespace JsonEvents.CPREvents.ClientSpecificClass.LocaleInformation
{
    public abstract class BaseLocaleInformation : ILocaleInformation
    {
        public abstract string GetApplicationLocale();
        public abstract string GetDeviceLanguage();
        public abstract string GetCountry();
    }
}
