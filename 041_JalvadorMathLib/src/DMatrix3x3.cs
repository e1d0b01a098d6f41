using System;

namespace Jalvador.MathLib
{
    /// <summary>
    /// A 3x3 rotation matrix of doubles for row vectors, so A * B applies A first.
    /// </summary>
    public struct DMatrix3x3
    {
        public DVector3 Row1;
        public DVector3 Row2;
        public DVector3 Row3;

        private DMatrix3x3(DVector3 row1, DVector3 row2, DVector3 row3)
        {
            Row1 = row1;
            Row2 = row2;
            Row3 = row3;
        }

        public static DMatrix3x3 RotationX(double angle)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return new DMatrix3x3(new DVector3(1, 0, 0), new DVector3(0, cos, sin), new DVector3(0, -sin, cos));
        }

        public static DMatrix3x3 RotationY(double angle)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return new DMatrix3x3(new DVector3(cos, 0, -sin), new DVector3(0, 1, 0), new DVector3(sin, 0, cos));
        }

        public static DMatrix3x3 RotationZ(double angle)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return new DMatrix3x3(new DVector3(cos, sin, 0), new DVector3(-sin, cos, 0), new DVector3(0, 0, 1));
        }

        public static DMatrix3x3 operator *(DMatrix3x3 left, DMatrix3x3 right)
        {
            DMatrix3x3 result = new DMatrix3x3();
            DVector3.Transform(ref left.Row1, ref right, ref result.Row1);
            DVector3.Transform(ref left.Row2, ref right, ref result.Row2);
            DVector3.Transform(ref left.Row3, ref right, ref result.Row3);
            return result;
        }
    }
}
