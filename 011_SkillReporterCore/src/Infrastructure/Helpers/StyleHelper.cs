using Xamarin.Forms;

namespace SkillReporter.Core.Infrastructure.Helpers
{
    /// <summary>
    /// Reads colours and styles from the application's resources by key.
    /// </summary>
    public static class StyleHelper
    {
        /// <summary>
        /// Keys of the colours drawing code asks for.
        /// </summary>
        public static class Color
        {
            public const string Green = nameof(Green);
            public const string Orange = nameof(Orange);
            public const string Neutrals = nameof(Neutrals);
            public const string DarkGray = nameof(DarkGray);
            public const string JellyBean = nameof(JellyBean);
            public const string DustyGray = nameof(DustyGray);
        }

        /// <summary>
        /// Color.Default when the key is missing.
        /// </summary>
        public static Xamarin.Forms.Color GetColor(string key)
            => Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Xamarin.Forms.Color color
                ? color
                : Xamarin.Forms.Color.Default;

        public static Style GetStyle(string key)
            => Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var value) ? value as Style : null;

        /// <summary>
        /// The height of the child that lies inside the container.
        /// </summary>
        public static double GetActualRelativeHeight(View container, View child)
            => System.Math.Max(0, System.Math.Min(child.Height, container.Height - child.Y));
    }
}
