/*
 * Turns an ARGB colour int into an Android Color with the same red, green and blue but full
 * opacity, dropping the alpha channel.
 */
using Android.Graphics;

namespace SkillReporter.App.Droid.Infrastructure.Extensions
{
  public static class ColorExtensions
    {
        public static Color GetColorFromInteger(this int color)
        {
            return Color.Rgb(Color.GetRedComponent(color), Color.GetGreenComponent(color), Color.GetBlueComponent(color));
        }
    }
}
