using System;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Comparisons of doubles that allow for rounding errors, used when the plot lays out its grid.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// True when value is greater than other, or within epsilon below it.
        /// </summary>
        public static bool IsGreaterOrEqual(this double value, double other, double epsilon)
        {
            return value >= other - Math.Abs(epsilon);
        }

        /// <summary>
        /// The value rounded to the nearest multiple of unit (unchanged for a unit of 0).
        /// </summary>
        public static double NearestWholeValue(this double value, double unit)
        {
            if (unit == 0)
                return value;
            return Math.Round(value / unit) * unit;
        }

        /// <summary>
        /// True when the value lies within tolerance of a whole number.
        /// </summary>
        public static bool IsWholeValue(this double value, double tolerance)
        {
            return Math.Abs(value - Math.Round(value)) <= Math.Abs(tolerance);
        }
    }
}
