/*
 * Splits the span from minValue to maxValue into numRanges equal half-open buckets. Each added
 * value bumps the count of the bucket it falls in, and that bucket records the smallest and
 * largest value it has seen.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace Jalvador.Lib3D
{
	internal class ValueStats
	{
		[DebuggerDisplay("C:{Count},[{MinRange}..{MaxRange}),[{MinValue}..{MaxValue}]")]
		class Range
		{
			public readonly double MinRange;
			public readonly double MaxRange;
			public double MinValue;
			public double MaxValue;
			public int Count;
			
			public Range(double minRange, double maxRange)
			{
				// Min and max start inverted, so the first value accepted sets both.
				MinRange = MaxValue = minRange;
				MaxRange = MinValue = maxRange;
			}
			
			public void AddValue(double value)
			{
				// Half-open test, so a value equal to the top bound of the last range is counted
				// nowhere.
				if (value >= MinRange && value < MaxRange)
				{
					Count++;
					
					//actual Min-Max
					if (value < MinValue) MinValue = value;
					if (value > MaxValue) MaxValue = value;
				}
			}
		}
		
		Range[] ranges;
		public ValueStats(double minValue, double maxValue, int numRanges)
		{
			ranges = new Range[numRanges];
			for(int i=0; i<numRanges; ++i)
			{
				//create the corresponding range
				var rangeSize = (maxValue - minValue) / numRanges;
				// For example, 0 to 10 with 4 ranges gives a size of 2.5 and the ranges [0,2.5),
				// [2.5,5), [5,7.5) and [7.5,10).
				ranges[i] = new Range(minValue + rangeSize*i, minValue + rangeSize*(i+1));
			}
		}
		
		/// <summary>
		/// checks on correct range and increases stats
		/// </summary>
		/// <param name="value"></param>
		public void AddValue(double value)
		{
			// Each range tests the value. Neighbouring bounds come from the same expression, so at
			// most one range accepts it.
			foreach(var range in ranges)
			{
				range.AddValue(value);
			}
		}

	}
}
