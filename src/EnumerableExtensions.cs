using System.Collections.Generic;
using System.Linq;

namespace GarviTor.Utilities.Collections
{
    /// <summary>
    /// Extensions on collections.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Whether a collection is null or holds no items.
        /// </summary>
        /// <param name="items">The collection to check.</param>
        /// <returns>True when items is null or empty.</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}
