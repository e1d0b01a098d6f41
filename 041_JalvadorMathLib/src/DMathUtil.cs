using System;

namespace Jalvador.MathLib
{
    public static class DMathUtil
    {
        private const double ZeroTolerance = 1e-6;

        public static bool IsZero(double value)
        {
            return Math.Abs(value) < ZeroTolerance;
        }

        public static double DegreesToRadians(double degrees)
        {
            return degrees * (Math.PI / 180.0);
        }

        /// <summary>
        /// Splits the rotation part of the matrix (rows are the frame's X, Y and Z axes) into
        /// angles u, v, w in radians such that it equals RotationX(u) * RotationY(v) * RotationZ(w).
        /// </summary>
        public static void GetEulerAngles(ref DMatrix matrix, ref double u, ref double v, ref double w)
        {
            double sinV = Math.Max(-1.0, Math.Min(1.0, -matrix.Row1.Z));
            v = Math.Asin(sinV);
            if (IsZero(Math.Cos(v)))
            {
                // Gimbal lock: only u + w (or u - w) is defined, so w is taken as zero.
                w = 0;
                u = Math.Atan2(-matrix.Row3.Y, matrix.Row2.Y);
            }
            else
            {
                u = Math.Atan2(matrix.Row2.Z, matrix.Row3.Z);
                w = Math.Atan2(matrix.Row1.Y, matrix.Row1.X);
            }
        }
    }
}
