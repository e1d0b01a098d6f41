/*
 * Wraps any single item, even null, as a one-element sequence.
 */
using System.Collections.Generic;

namespace Jalvador.BaseLib {
	public static class EnumerableExtensions
	{
		public static IEnumerable<T> Yield<T>(this T item)
		{
			yield return item;
		}
	}
}
