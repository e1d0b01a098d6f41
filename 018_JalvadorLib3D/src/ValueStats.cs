/*
 * Builds a histogram by dividing [minValue, maxValue) into numRanges equal-width ranges. AddValue
 * offers each value to every range. A range counts only the values that fall in its half-open
 * interval and tracks the smallest and largest of them. A value equal to maxValue or outside the
 * span lands in no range.
 */
using System;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Split values into numRanges
	/// </summary>
	class ValueStats
	{
		#region [Public Methods]
		public ValueStats(double minValue, double maxValue, int numRanges)
		{
			ranges = new Range[numRanges];
			for (var i = 0; i < numRanges; i++)
			{
				// For example minValue 0, maxValue 10 and numRanges 4 give delta 2.5 and ranges
				// [0,2.5), [2.5,5), [5,7.5) and [7.5,10).
				var delta = (maxValue - minValue) / numRanges;
				ranges[i] = new Range(minValue + delta * i, minValue + delta * (i + 1));
			}
		}

		public void AddValue(double value)
		{
			foreach (var r in ranges)
			{
				r.AddValue(value);
			}
		}
		#endregion

		#region [Private Fields]
		Range[] ranges;
		#endregion

		#region [NestedClasses]
		[System.Diagnostics.DebuggerDisplay("C:{Count},[{MinRange}..{MaxRange}),[{MinValue}..{MaxValue}]")]
		class Range
		{
			#region [Public Fields]
			public readonly double MinRange;
			public readonly double MaxRange;
			public double MinValue;
			public double MaxValue;
			public int Count;
			#endregion
			#region [Construtors]
			public Range(double minRange, double maxRange)
			{
				// MaxValue starts at the range's lower bound and MinValue at its upper bound, so
				// the first value counted replaces both. Until then, MinValue > MaxValue marks an
				// empty range.
				MinRange = MaxValue = minRange;
				MaxRange = MinValue = maxRange;
			}
			#endregion
			#region [Public Methods]
			public void AddValue(double value)
			{
				if (value >= MinRange && value < MaxRange)
				{
					Count++;
					if (value < MinValue)
					{
						MinValue = value;
					}
					if (value > MaxValue)
					{
						MaxValue = value;
					}
				}
			}
			#endregion
		}
		#endregion
	}
}
