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

        /// <summary>
        /// The index of item among the count elements from startIndex on (e.g. the range a
        /// collection is about to remove), or -1 when it is not there.
        /// </summary>
        public static int ContainsInRange<T>(this IEnumerable<T> items, T item, int startIndex, int count)
        {
            int index = 0;
            foreach (var element in items)
            {
                if (index >= startIndex + count)
                    break;
                if (index >= startIndex && EqualityComparer<T>.Default.Equals(element, item))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
