namespace Jalvador.MathLib
{
    /// <summary>
    /// A 4x4 matrix of doubles for row vectors: Row4 holds the translation.
    /// </summary>
    public struct DMatrix
    {
        public DVector4 Row1;
        public DVector4 Row2;
        public DVector4 Row3;
        public DVector4 Row4;

        /// <summary>
        /// Scaling, then rotation, then translation.
        /// </summary>
        public static DMatrix AffineTransformation(double scaling, DQuaternion rotation, DVector3 translation)
        {
            double xx = rotation.X * rotation.X, yy = rotation.Y * rotation.Y, zz = rotation.Z * rotation.Z;
            double xy = rotation.X * rotation.Y, zw = rotation.Z * rotation.W, zx = rotation.Z * rotation.X;
            double yw = rotation.Y * rotation.W, yz = rotation.Y * rotation.Z, xw = rotation.X * rotation.W;

            DMatrix result;
            result.Row1 = new DVector4(scaling * (1.0 - 2.0 * (yy + zz)), scaling * 2.0 * (xy + zw), scaling * 2.0 * (zx - yw), 0.0);
            result.Row2 = new DVector4(scaling * 2.0 * (xy - zw), scaling * (1.0 - 2.0 * (zz + xx)), scaling * 2.0 * (yz + xw), 0.0);
            result.Row3 = new DVector4(scaling * 2.0 * (zx + yw), scaling * 2.0 * (yz - xw), scaling * (1.0 - 2.0 * (yy + xx)), 0.0);
            result.Row4 = new DVector4(translation, 1.0);
            return result;
        }
    }
}
