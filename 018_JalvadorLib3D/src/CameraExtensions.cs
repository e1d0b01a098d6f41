/*
 * Supplies fixed rotation matrices that carry a chosen pair of coordinate axes onto the X and Y
 * axes. The static constructor builds each matrix once as a signed axis permutation.
 * GetFrontMatrix picks one by plane and inverted flag, and the extension overload takes the plane
 * from the camera's FrontViewPlane.
 */
using SharpDX;
using System;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
    public static class CameraExtensions
    {
        #region 设置围绕坐标轴正视

        /// <summary>
        /// Using row vector times matrix, each field sends the plane's first named axis to X and
        /// its second to Y. An i suffix marks the inverse mapping, which is the transpose.
        /// </summary>
        static Matrix s_oXY;
        static Matrix s_oYZ;
        static Matrix s_oYZi;
        static Matrix s_oZX;
        static Matrix s_oZXi;
        static Matrix s_oYX;
        static Matrix s_oZY;
        static Matrix s_oZYi;
        static Matrix s_oXZ;
        static Matrix s_oXZi;

        static CameraExtensions()
        {
            s_oXY = Matrix.Identity;
            s_oYZ = Matrix.Zero;
            // A row vector (x,y,z) becomes (y,z,x), so the YZ plane lands on XY.
            s_oYZ.M13 = s_oYZ.M21 = s_oYZ.M32 = s_oYZ.M44 = 1;
            s_oYZi = Matrix.Zero;
            s_oYZi.M31 = s_oYZi.M12 = s_oYZi.M23 = s_oYZi.M44 = 1;
            s_oZX = Matrix.Zero;
            s_oZX.M12 = s_oZX.M23 = s_oZX.M31 = s_oZX.M44 = 1;
            s_oZXi = Matrix.Zero;
            s_oZXi.M21 = s_oZXi.M32 = s_oZXi.M13 = s_oZXi.M44 = 1;
            s_oYX = Matrix.Zero;
            s_oYX.M12 = s_oYX.M21 = s_oYX.M44 = 1;
            // Swapping X and Y alone would mirror the scene, and negating Z keeps the determinant
            // at +1. The swap is its own inverse, so it has no inverted copy.
            s_oYX.M33 = -1;
            s_oZY = Matrix.Zero;
            s_oZY.M31 = s_oZY.M22 = s_oZY.M44 = 1;
            s_oZY.M13 = -1;
            s_oZYi = Matrix.Zero;
            s_oZYi.M13 = s_oZYi.M22 = s_oZYi.M44 = 1;
            s_oZYi.M31 = -1;
            s_oXZ = Matrix.Zero;
            s_oXZ.M11 = s_oXZ.M32 = s_oXZ.M44 = 1;
            s_oXZ.M23 = -1;
            s_oXZi = Matrix.Zero;
            s_oXZi.M11 = s_oXZi.M23 = s_oXZi.M44 = 1;
            s_oXZi.M32 = -1;
        }

        public static Matrix GetFrontMatrix(CoordPlane plane, bool inverted)
        {
            switch (plane)
            {
                case CoordPlane.oXY:
                    return s_oXY;
                case CoordPlane.oYZ:
                    if (!inverted)
                        return s_oYZ;
                    else
                        return s_oYZi;
                case CoordPlane.oZX:
                    if (!inverted)
                        return s_oZX;
                    else
                        return s_oZXi;
                case CoordPlane.oYX:
                    return s_oYX;
                case CoordPlane.oZY:
                    if (!inverted)
                        return s_oZY;
                    else
                        return s_oZYi;
                case CoordPlane.oXZ:
                    if (!inverted)
                        return s_oXZ;
                    else
                        return s_oXZi;
            }
            // Reached for any CoordPlane value the cases above do not match.
            throw new ArgumentOutOfRangeException(nameof(plane));
        }

        /// <summary>
        /// Defaults to the non-inverted matrix.
        /// </summary>
        public static Matrix GetFrontMatrix(this ICameraParameters camera, bool inverted = false)
        {
            return CameraExtensions.GetFrontMatrix(camera.FrontViewPlane, inverted);
        }

        #endregion
    }
}
