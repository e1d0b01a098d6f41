using System;

namespace Jalvador.MathLib
{
    /// <summary>
    /// A three component vector of doubles.
    /// </summary>
    public struct DVector3
    {
        public double X;
        public double Y;
        public double Z;

        public static readonly DVector3 Zero = new DVector3();

        public DVector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double Length()
        {
            return Math.Sqrt(LengthSquared());
        }

        public double LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        /// <summary>
        /// Scales the vector to unit length; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            double length = Length();
            if (!DMathUtil.IsZero(length))
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        public static double Dot(DVector3 left, DVector3 right)
        {
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        public static DVector3 Cross(DVector3 left, DVector3 right)
        {
            return new DVector3(left.Y * right.Z - left.Z * right.Y,
                                left.Z * right.X - left.X * right.Z,
                                left.X * right.Y - left.Y * right.X);
        }

        /// <summary>
        /// Transforms the point (row vector, w = 1) by the matrix.
        /// </summary>
        public static void Transform(ref DVector3 vector, ref DMatrix transform, ref DVector4 result)
        {
            result = new DVector4(
                vector.X * transform.Row1.X + vector.Y * transform.Row2.X + vector.Z * transform.Row3.X + transform.Row4.X,
                vector.X * transform.Row1.Y + vector.Y * transform.Row2.Y + vector.Z * transform.Row3.Y + transform.Row4.Y,
                vector.X * transform.Row1.Z + vector.Y * transform.Row2.Z + vector.Z * transform.Row3.Z + transform.Row4.Z,
                vector.X * transform.Row1.W + vector.Y * transform.Row2.W + vector.Z * transform.Row3.W + transform.Row4.W);
        }

        /// <summary>
        /// Rotates the vector (row vector) by the matrix.
        /// </summary>
        public static void Transform(ref DVector3 vector, ref DMatrix3x3 transform, ref DVector3 result)
        {
            result = transform.Row1 * vector.X + transform.Row2 * vector.Y + transform.Row3 * vector.Z;
        }

        public static DVector3 operator +(DVector3 left, DVector3 right)
        {
            return new DVector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static DVector3 operator -(DVector3 left, DVector3 right)
        {
            return new DVector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static DVector3 operator *(DVector3 value, double scale)
        {
            return new DVector3(value.X * scale, value.Y * scale, value.Z * scale);
        }

        public static DVector3 operator /(DVector3 value, double scale)
        {
            return new DVector3(value.X / scale, value.Y / scale, value.Z / scale);
        }
    }
}
