/*
 * Builds a bucketed k-d tree over points of type T and answers nearest-neighbour queries. Points
 * are appended to one shared _buffer, and nodes store only indices into it. Add walks from the
 * root to a leaf, which splits in two at the median once it fills to _bucketSize. Each child level
 * cycles to the next axis, read through _axisGetter. FindNearest searches the leaf on the query's
 * side first and crosses a splitting plane only when the best distance found so far does not rule
 * out the far side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.Lib3D
{
	internal class KDTree<T>
	{
		#region [Private Fields]
		List<T> _buffer;
		readonly int _dimensions;
		readonly int _bucketSize;
		/// <summary>
		/// Called as (point, axis) with axis in 0.._dimensions-1, and must return that point's
		/// coordinate along the axis.
		/// </summary>
		Func<T, int, float> _axisGetter;
		/// <summary>
		/// Updated only by Node constructors, which record the deepest level and the total number
		/// of nodes created.
		/// </summary>
		int _max_level;
		int _node_count;
		Node _root;
		#endregion

		#region [Constructor]
		public KDTree(int bucketSize, Func<T, int, float> axisGetter, int dimensions = 3)
		{
			_dimensions = dimensions;
			_bucketSize = bucketSize;
			_axisGetter = axisGetter;
			_buffer = new System.Collections.Generic.List<T>();
			_root = new Node(this, null, 0);
		}
		#endregion

		#region [Public Methods]
		public int AddPoint(T point)
		{
			_root.Add(point);
			// The point was just appended to _buffer, so its index is Count-1; that index works
			// with the indexer and is what FindNearest returns.
			return _buffer.Count - 1;
		}
		#endregion

		#region [Public Properties]
		public int Count { get { return _buffer.Count; } }
		public T this[int index]
		{
			get
			{
				return _buffer[index];
			}
		}
		#endregion

		#region [Public Methods]
		/// <summary>
		/// On entry distance is the search cutoff: only points with a distance below it are
		/// accepted. On return it holds the best distance found. The result is -1 when no point
		/// beats the cutoff. distanceCheck gets only a candidate, so the caller's closure must
		/// measure from that candidate to the query point.
		/// </summary>
		public int FindNearest(T point, ref float distance, Func<T, float> distanceCheck)
		{
			return _root.FindNearest(point, ref distance, distanceCheck);
		}
		#endregion

		#region [Nested Classes]
		private class Node
		{
			#region [Private Fields]
			readonly KDTree<T> _tree;
			readonly Node _up;
			readonly int _level;
			readonly int _axis;
			float _offset;
			Node _left;
			Node _right;
			/// <summary>
			/// A non-null list marks a leaf holding buffer indices; internal nodes set it to null
			/// and route by _offset on _axis.
			/// </summary>
			List<int> _data;
			#endregion

			#region [Constructors]
			public Node(KDTree<T> tree, Node up, int level, List<int> data = null)
			{
				_tree = tree;
				if (_tree._max_level < level)
				{
					_tree._max_level = level;
				}
				_tree._node_count++;
				_up = up;
				_level = level;
				// The axis cycles with depth; with 3 dimensions, levels 0, 1, 2 and 3 split on X,
				// Y, Z and X again.
				_axis = level % _tree._dimensions;
				_data = data ?? new List<int>(tree._bucketSize);
			}
			#endregion

			#region [Methods]
			public void Add(T point)
			{
				var getter = _tree._axisGetter;
				var pointCoord = getter(point, _axis);
				if (_data == null)
				{
					// Coordinates equal to the split value go right, which matches the right child
					// holding the upper half at split time.
					if (pointCoord < _offset)
					{
						_left.Add(point);
					}
					else
					{
						_right.Add(point);
					}
				}
				else
				{
					var buffer = _tree._buffer;
					int i = 0;
					// Linear scan that places the new index before the first entry whose
					// coordinate on this axis is not smaller.
					while (i < _data.Count && getter(buffer[_data[i]], _axis) < pointCoord)
					{
						i++;
					}

					// The index is taken before the point is appended, so it equals the point's
					// position in _buffer.
					_data.Insert(i, buffer.Count);
					buffer.Add(point);

					//split
					if (_data.Count >= _tree._bucketSize)
					{
						// Splits at half. With bucketSize 4 and coordinates 1, 3, 5 and 7, the
						// left child gets 1 and 3, the right gets 5 and 7, and _offset becomes
						// (3+5)/2=4. leftData reuses this node's list, and clearing _data
						// afterwards turns this node into an internal one.
						var rightData = new List<int>(_tree._bucketSize);
						var half = _data.Count / 2;
						rightData.AddRange(_data.Skip(half));
						var leftData = _data;
						leftData.RemoveRange(half, _data.Count - half);
						_left = new Node(_tree, this, _level + 1, leftData);
						_right = new Node(_tree, this, _level + 1, rightData);
						_offset = (getter(buffer[leftData[half - 1]], _axis) + getter(buffer[rightData[0]], _axis)) / 2.0f;
						_data = null;
					}
				}
			}

			public int FindNearest(T point, ref float distance, Func<T, float> distanceCheck)
			{
				var buffer = _tree._buffer;
				var pointCoord = _tree._axisGetter(point, _axis);
				if (_data == null)        //if this is not a leaf
				{
					if (pointCoord < _offset)
					{
						var idx = _left.FindNearest(point, ref distance, distanceCheck);
						// The far side can only hold a closer point if the best distance reaches
						// the plane; for example offset 4, query coordinate 3 and best 0.5 is
						// below the gap of 1, so the right side is skipped.
						if (idx >= 0 && distance < _offset - pointCoord)
						{
							return idx;
						}
						var idx2 = _right.FindNearest(point, ref distance, distanceCheck);
						// The far child returns -1 unless it improved distance, so the near result
						// is kept in that case.
						return idx2 < 0 ? idx : idx2;
					}
					else
					{
						var idx = _right.FindNearest(point, ref distance, distanceCheck);
						if (idx >= 0 && distance < pointCoord - _offset)
						{
							return idx;
						}
						var idx2 = _left.FindNearest(point, ref distance, distanceCheck);
						return idx2 < 0 ? idx : idx2;
					}
				}
				else        //this is leaf
				{
					// The leaf scans all of its points and updates the shared distance in place,
					// so later nodes only accept strictly closer candidates.
					var maxCount = _data.Count;
					var nearestIdx = -1;
					for (int i = 0; i < maxCount; i++)
					{
						var idx = _data[i];
						var d = distanceCheck(buffer[idx]);
						if (d < distance)
						{
							distance = d;
							nearestIdx = idx;
						}
					}
					return nearestIdx;
				}
			}
			#endregion
		}
		#endregion
	}
}
