/*
 * XAML markup extension that turns its Source text into an ImageSource loaded from this assembly's
 * embedded resources. Source is the content property, and a null Source yields null.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Infrastructure.Extensions
{
    [ContentProperty("Source")]
    public class SvgImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            return ImageSource.FromResource(Source, typeof(SvgImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
