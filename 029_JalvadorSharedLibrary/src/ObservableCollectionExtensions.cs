using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Jalvador.SharedLibrary {
	public static class ObservableCollectionExtensions {
		/// <summary>
		/// Insert element to ObservableCollection keeping it sorted by values
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection">Original sorted observable collection</param>
		/// <param name="element">Element which is inserted keeping sorting used to compare elements</param>
		public static void InsertSorted<T>(this Collection<T> collection, T element) where T : IComparable {
			InsertSortedInternal<T>(collection, 0, collection.Count, element, (a, b) => a.CompareTo(b));
		}

		/// <summary>
		/// Insert element to ObservableCollection keeping it sorted by values
		/// </summary>
		/// <typeparam name="T">The type of collection item</typeparam>
		/// <param name="collection">Original sorted observable collection</param>
		/// <param name="element">Element which is inserted keeping sorting used to compare elements</param>
		/// <param name="comparison">Comparison function</param>
		public static void InsertSorted<T>(this Collection<T> collection, T element, Comparison<T> comparison) {
			InsertSortedInternal<T>(collection, 0, collection.Count, element, comparison);
		}

		/// <summary>
		/// Recursive binary search over the half-open range [startIndex, endIndex). When elements
		/// are equal, the new one goes after them, so insertion is stable. For example, inserting 2
		/// into [1,2,3] puts it at index 2.
		/// </summary>
		static void InsertSortedInternal<T>(Collection<T> collection, int startIndex, int endIndex,
											T element, Comparison<T> comparison) {
			if (startIndex == endIndex) {
				collection.Insert(startIndex, element);
				return;
			}
			int index = (endIndex + startIndex) / 2;
			if (comparison(element, collection[index]) >= 0) {
				InsertSortedInternal(collection, index + 1, endIndex, element, comparison);
			} else {
				InsertSortedInternal(collection, startIndex, index, element, comparison);
			}
			return;
		}

		/// <summary>
		/// No element replacement but just move elements inside collection 
		/// </summary>
		/// <typeparam name="T">The type of collection item</typeparam>
		/// <param name="collection"></param>
		/// <param name="comparison">Comparision function</param>
		public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison) {
			var sortedElements = collection.ToList();
			sortedElements.Sort(comparison);
			foreach (T sorted in sortedElements) {
				int curIndex = collection.IndexOf(sorted);
				int sortedIndex = sortedElements.IndexOf(sorted);
				if (curIndex != sortedIndex && curIndex != -1 && sortedIndex != -1) {
					collection.Move(curIndex, sortedIndex);
				}
			}
		}

		/// <summary>
		/// Clears and refills the collection. Observers see one Reset and then one Add per item.
		/// </summary>
		public static void SortEx<T>(this ObservableCollection<T> collection, Comparison<T> comparison) {
			var sortedElements = collection.ToList();
			sortedElements.Sort(comparison);
			collection.Clear();
			foreach (T sorted in sortedElements) {
				collection.Add(sorted);
			}
		}

		static void InternalSort<T>(this ObservableCollection<T> collection, IEnumerable<T> sortedItems) {
			List<T> sortedElements = sortedItems.ToList();
			foreach (T item in sortedElements) {
				collection.Move(collection.IndexOf(item), sortedElements.IndexOf(item));
			}
		}

		/// <summary>
		/// Builds a collection of type C by adding the items in enumeration order.
		/// </summary>
		public static C ToObservableCollection<T, C>(this IEnumerable<T> enumerable) where C : ObservableCollection<T>, new() {
			C retCollection = new C();
			foreach (T item in enumerable) {
				retCollection.Add(item);
			}
			return retCollection;
		}

		public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable) {
			return enumerable.ToObservableCollection<T, ObservableCollection<T>>();
		}
		public static ObservableCollectionEx<T> ToObservableCollectionEx<T>(this IEnumerable<T> enumerable) {
			return enumerable.ToObservableCollection<T, ObservableCollectionEx<T>>();
		}

		/// <summary>
		/// Binary searches the collection for index to insert element 
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="sortedCollection">The collection which has to be sorted</param>
		/// <param name="count">Collection count</param>
		/// <param name="compare">sortedCollection values compare function</param>
		/// <param name="insertPos"></param>
		/// <returns>Index of the sortedCollection element on success or -1 on failure.</returns>
		public static int BinarySearch<T>(IList<T> sortedCollection, int count, Func<IList<T>, int, int> compare, out int insertPos) {
			int min = 0;
			int max = count - 1;
			int middle = 0;

			// With count 0, max is -1, so the loop and the min == max branch are both skipped.
			while (min < max) {
				middle = (min + max) / 2;
				int comp = compare(sortedCollection, middle);
				if (comp == 0) {
					insertPos = middle;
					return middle;
				} else if (comp > 0) {
					min = middle + 1;
				} else {
					max = middle - 1;
				}
			}

			if (min == max) {
				int comp = compare(sortedCollection, min);
				if (comp == 0) {
					insertPos = min;
					return min;
				}
				insertPos = (comp > 0) ? min + 1 : min;
			} else {
				// Reached when the search narrows to an empty range (min > max), which includes an
				// empty collection with count 0. insertPos then falls back to the last probed
				// middle, which is 0 when no probe was made.
				insertPos = middle;
			}
			return -1;
		}
	}
}
