using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// KD Tree Implementation
	/// </summary>
	/// <typeparam name="T"></typeparam>
	internal class KDTree<T>
	{
		/// <summary>
		/// Node of the tree
		/// </summary>
		private class Node
		{
			/// <summary>
			/// Points live once in the tree's shared buffer; nodes hold only indices into it, so an
			/// index returned by AddPoint stays valid.
			/// </summary>
			private readonly KDTree<T> _tree;
			private readonly Node _up;
			private readonly int _level;
			private readonly int _axis;
			private float _offset;
			private Node _left;
			private Node _right;
			/// <summary>
			/// Null marks an inner node; a leaf keeps its indices sorted by the value on its own
			/// axis.
			/// </summary>
			List<int> _data;


			public Node(KDTree<T> tree, Node up, int level, List<int> data = null)
			{
				_tree = tree;
				// Counters on the tree are updated as each node is built, so they hold the deepest
				// level and the total node count.
				if (_tree._max_level < level)
				{
					_tree._max_level = level;
				}

				_tree._node_count++;
				_up = up;
				_level = level;
				// The split axis cycles with depth, e.g. with 3 dimensions levels 0,1,2,3 split on
				// axes 0,1,2,0.
				_axis = level % _tree._dimensions;
				_data = data ?? new List<int>(tree._bucketSize);
			}

			public void Add(T point)
			{
				var getter = _tree._axisGetter;
				var pointAxis = getter(point, _axis);
				// Points on the split value go right, matching the strict less-than used when
				// searching.
				if(_data == null)
				{
					// non-leaf
					if(pointAxis < _offset)
					{
						_left.Add(point);
					}
					else
					{
						_right.Add(point);
					}
					return;
				}

				// Leaf
				var buffer = _tree._buffer;
				int addPos;
				// Linear scan keeps the leaf sorted; equal values are inserted after existing
				// ones.
				for (addPos = 0; addPos < _data.Count && getter(buffer[_data[addPos]],_axis) < pointAxis; addPos++)
				{ }

				// The new index is the buffer count before the add, which is why AddPoint can
				// return Count - 1.
				_data.Insert(addPos, buffer.Count);
				buffer.Add(point);
				// Do split if we're full
				if(_data.Count >= _tree._bucketSize)
				{
					var right = new List<int>(_tree._bucketSize);
					// Sorted order makes this a median split, e.g. a bucket of 8 puts 4 indices
					// left and 4 right.
					var splitPos = _data.Count / 2;
					right.AddRange(_data.Skip(splitPos));
					var left = _data;
					// The left child reuses this list instead of copying it; this node gives it up
					// when _data is set to null below.
					left.RemoveRange(splitPos, _data.Count - splitPos);
					this._left = new Node(_tree, this, _level + 1, left);
					this._right = new Node(_tree, this, _level + 1, right);
					// Set Split AXIS values to the middle of the two items that we've split on(not the boundary of the split!)
					this._offset = (getter(buffer[left[splitPos - 1]],_axis) +  getter(buffer[right[0]],_axis))/ 2;
					// Clearing the list turns this node into an inner node; later adds are routed
					// by _offset.
					this._data = null;
				}
			}

			/// <summary>
			/// Returns a buffer index or -1; distance is only lowered, so the caller must seed it
			/// with an upper bound.
			/// </summary>
			public int FindNearest(T point, ref float distance, Func<T, float> distanceCheck)
			{
				var dataBuffer = _tree._buffer;
				var getter = _tree._axisGetter;
				var pointOffset = getter(point, _axis);
				if (_data == null)
				{
					// Non leaf
                    if (pointOffset < _offset)
                    {
                        var newInfo = _left.FindNearest(point, ref distance, distanceCheck);
                        // The other side is skipped only when the best distance is already smaller
                        // than the gap to the split plane, so distanceCheck must be comparable to
                        // a distance along one axis.
                        if (newInfo >= 0 && distance < _offset - pointOffset)
                            return newInfo;
                        
                        var backupInfo = _right.FindNearest(point, ref distance, distanceCheck);
                        // The far side only returns an index if it beat the near side's distance,
                        // so it wins when non-negative.
                        return backupInfo >= 0 ? backupInfo : newInfo;
                    }
					
					var tmpInfo = _right.FindNearest(point, ref distance, distanceCheck);
					if (tmpInfo >= 0 && distance < pointOffset - _offset)
						return tmpInfo;
					
					var altInfo = _left.FindNearest(point, ref distance, distanceCheck);
					return altInfo < 0 ? tmpInfo : altInfo;
				}

                var bestItem = -1;
				
				//it is a leaf, so just search its data
				for (int i = 0, n = _data.Count; i < n; i++)
				{
					var candidate = _data[i];
					var ret = distanceCheck(dataBuffer[candidate]);
					// Strict comparison keeps the first of equally distant points.
					if (ret < distance)
					{
                        distance = ret;
                        bestItem = candidate;
					}
				}
				
				return bestItem;
			}
		}
		
		private List<T> _buffer;
		private readonly int _dimensions;
		private readonly int _bucketSize;
		private Func<T, int, float> _axisGetter;
		private int _max_level;
		private int _node_count;
		private Node _root;

		/// <summary>
		/// bucketSize is the leaf size that triggers a split and should be at least 2, since a
		/// split of one item leaves an empty left side to read from.
		/// </summary>
		public KDTree(int bucketSize, Func<T, int, float> axisGetter, int dimensions = 3)
		{
			this._dimensions = dimensions;
			this._bucketSize = bucketSize;
			this._axisGetter = axisGetter;
			this._buffer = new List<T>();
			this._root = new Node(this, null, 0);
		}

		/// <summary>
		/// Add a point into the kd-tree
		/// </summary>
		/// <param name="point">Point to be added</param>
		/// <returns>Index of the added point</returns>
		public int AddPoint(T point)
		{
			_root.Add(point);
			return this._buffer.Count - 1;
		}
		/// <summary>
		/// Number of elements contained in the kd-tree
		/// </summary>
		public int Count
		{
			get { return this._buffer.Count; }
		}

		/// <summary>
		/// Retrieves an element contained in the KDTree
		/// </summary>
		/// <param name="index">Index of the KDTree element to return</param>
		public T this[int index]
		{
			get { return _buffer[index]; }
		}

		/// <summary>
		/// Find the nearest point to the requested from the kd-tree
		/// </summary>
		/// <param name="point">Point to measure against</param>
		/// <param name="distance">Best distance so far</param>
		/// <param name="distanceCheck">Function to calculate distance(or metric) between target and the point we're currently checking for</param>
		/// <returns>The buffer entry corresponding to the nearest found point (or -1 if none was found).</returns>
		public int FindNearest(T point, ref float distance, Func<T, float> distanceCheck)
		{
			return _root.FindNearest(point, ref distance, distanceCheck);
		}
	}
}
