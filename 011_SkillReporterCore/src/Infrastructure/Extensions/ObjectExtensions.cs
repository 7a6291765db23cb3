using System;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class ObjectExtensions
    {
        public static bool Invert(this bool value) => !value;

        /// <summary>
        /// Runs the action on the item, so it can follow a null-conditional call.
        /// </summary>
        public static void Do<T>(this T item, Action<T> action) => action(item);
    }
}
