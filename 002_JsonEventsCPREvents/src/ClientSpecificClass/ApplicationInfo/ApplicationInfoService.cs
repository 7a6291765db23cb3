/*
 * Factory that returns a new BaseApplicationInfo on each call, typed only as IApplicationInfo.
 */
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;

namespace JsonEvents.CPREvents.ClientSpecificClass.ApplicationInfo
{
    public static class ApplicationInfoService
    {
        public static IApplicationInfo Create()
        {
            return new BaseApplicationInfo();
        }
    }
}
