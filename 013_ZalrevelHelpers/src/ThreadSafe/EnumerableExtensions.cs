using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrevel.Helpers.ThreadSafe
{
    public static class EnumerableExtensions
    {
        /// <summary>Copies the items; a source changed by another thread while being read is read again.</summary>
        public static List<T> ToSafeList<T>(this IEnumerable<T> source)
        {
            while (true)
            {
                try
                {
                    return source.ToList();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}
