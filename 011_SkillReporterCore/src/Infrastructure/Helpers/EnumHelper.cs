/*
 * Casts the untyped array that Enum.GetValues returns into a typed sequence of the enum's declared
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SkillReporter.Core.Infrastructure.Helpers
{
    public static class EnumHelper
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
