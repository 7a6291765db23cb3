// Stand-in for Xamarin.CommunityToolkit.Effects.ShadowEffect: the attached shadow properties the
// XAML sets, kept on the element (no platform draws the shadow here).
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.Effects
{
    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.CreateAttached("Opacity", typeof(double), typeof(ShadowEffect), -1d);
        public static readonly BindableProperty RadiusProperty = BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), -1d);
        public static readonly BindableProperty OffsetXProperty = BindableProperty.CreateAttached("OffsetX", typeof(double), typeof(ShadowEffect), 0d);
        public static readonly BindableProperty OffsetYProperty = BindableProperty.CreateAttached("OffsetY", typeof(double), typeof(ShadowEffect), 0d);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);
        public static double GetOpacity(BindableObject view) => (double)view.GetValue(OpacityProperty);
        public static double GetRadius(BindableObject view) => (double)view.GetValue(RadiusProperty);
        public static double GetOffsetX(BindableObject view) => (double)view.GetValue(OffsetXProperty);
        public static double GetOffsetY(BindableObject view) => (double)view.GetValue(OffsetYProperty);
    }
}
