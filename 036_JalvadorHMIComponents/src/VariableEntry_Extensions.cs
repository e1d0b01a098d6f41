/*
 * Reads a VariableEntry's array shape and checks index lists against it: dimension_size, when
 * present, gives one bound per dimension; otherwise a positive length marks a one-dimensional
 * array and anything else a scalar.
 */
using System;
using System.Diagnostics;
using static Jalvador.CommunicationsLibrary.EDPROG;

namespace Jalvador.HMIComponents
{
    public static class VariableEntry_Extensions
    {
        public const int MinArrayIndex = 0;

        /// <summary>
        /// Gives the dimension count: dimension_size {3,4} gives 2, length 10 with no
        /// dimension_size gives 1, and length 0 gives 0.
        /// </summary>
        public static int GetIndexArrayLength(this VariableEntry var)
        {
            if (var.dimension_size != null) return var.dimension_size.Length;
            else return (var.length > 0) ? 1 : 0;
        }

        /// <summary>
        /// Fewer indices than dimensions pass, and only the leading ones are checked: with
        /// dimension_size {3,4}, {2} is valid while {1,4} fails with badIndexIndex 1. badIndexIndex
        /// is -1 whenever a failure is not tied to one position.
        /// </summary>
        public static bool CheckVarIndexValidity(this VariableEntry var, int[] indices, out int badIndexIndex)
        {
            Debug.Assert(var != null);
            if (var.dimension_size != null)
            {
                // check n-dimensional array
                if (indices == null || indices.Length > var.dimension_size.Length)
                {
                    badIndexIndex = -1;
                    return false;
                }
                for (int i = 0, end = Math.Min(var.dimension_size.Length, indices.Length); i < end; i++)
                {
                    if (indices[i] < 0 || indices[i] >= var.dimension_size[i])
                    {
                        badIndexIndex = i;
                        return false;
                    }
                }
                badIndexIndex = -1;
                return true;
            }

            if (indices == null || indices.Length == 0)
            {
                // no requirement
                badIndexIndex = -1;
                return true;
            }

            // A one-dimensional array accepts exactly one index from 0 to length-1; with length 5,
            // index 5 fails at position 0.
            if (var.length > 0 && indices.Length == 1)
            {
                // check 1-dimensional array
                if (indices[0] < 0 || indices[0] >= var.length)
                {
                    badIndexIndex = 0;
                    return false;
                }
                badIndexIndex = -1;
                return true;
            }

            // not an array
            badIndexIndex = -1;
            // Reached when a scalar gets indices, or a one-dimensional array gets more than one
            // index.
            return false;
        }
    }
}
