using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio
{
    /// <summary>
    /// Instance forms of the emptiness checks, in the root namespace so every Studio file sees
    /// them (they win over Core.Extensions' string form where both are in scope).
    /// </summary>
    public static class StudioExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
