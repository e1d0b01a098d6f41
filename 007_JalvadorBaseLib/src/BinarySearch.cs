/*
 * Recursive binary search over a list sorted to match a caller-supplied comparison; it reports the
 * matching index, or -1 when no element compares equal.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.BaseLib
{
    public static class BinarySearch<T>
    {
        /// <summary>
        /// comparison must return zero on a match and positive when the target lies after the
        /// element; for [1,3,5,7] seeking 5, middle 1 gives positive, then range 2..3 finds 5 at
        /// index 2; an empty list gives end -1 and returns false.
        /// </summary>
        public static bool Find(IReadOnlyList<T> collection, Func<T, int> comparison, out int index)
        {
            return Find(collection, 0, collection.Count - 1, comparison, out index);
        }

        private static bool Find(IReadOnlyList<T> collection, int start, int end, Func<T, int> comparison, out int index)
        {
            index = -1;
            if (end < start) return false;
            if (end == start) 
            { 
                if (comparison(collection[start]) == 0)
                {
                    index = start;
                    return true;
                }
                return false;
            }
            int middle = (start + end) / 2;
            var r = comparison(collection[middle]);
            if (r == 0)
            {
                index = middle;
                return true;
            }
            return r > 0 ? Find(collection, middle + 1, end, comparison, out index) : Find(collection, start, middle - 1, comparison, out index);
        }
    }
}
