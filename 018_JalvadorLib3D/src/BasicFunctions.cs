using System;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Small numeric helpers shared by the kinematic models.
    /// </summary>
    public static class BasicFunctions
    {
        /// <summary>
        /// Limits value to the range min..max, e.g. a cosine to -1..1 before Acos.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }
    }
}
