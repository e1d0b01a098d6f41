using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Adding several items to any collection at once.
    /// </summary>
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
