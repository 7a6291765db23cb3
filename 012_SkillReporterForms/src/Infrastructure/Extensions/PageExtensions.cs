/*
 * Makes a page use full-screen presentation when it is shown modally on iOS, through the
 * Xamarin.Forms platform-specific API. A null page throws ArgumentNullException.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SkillReporter.Forms.Infrastructure.Extensions
{
    public static class PageExtensions
    {
        public static void SetModalPagePresentationStyle(this Xamarin.Forms.Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetModalPresentationStyle(page.On<iOS>(),
                UIModalPresentationStyle.FullScreen);
        }
    }
}
