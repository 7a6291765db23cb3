/*
 * Factory that returns a new Android LocaleInformation on each call, typed as ILocaleInformation.
 */
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;

namespace JsonEvents.CPREvents.ClientSpecificClass.LocaleInformation
{
    public static class LocaleInformationService
    {
        public static ILocaleInformation Create()
        {
            return new LocaleInformation();
        }
    }
}
