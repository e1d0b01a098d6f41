using System;
using SharpDX;

namespace Jalvador.Lib3D.Model
{
    public static class Vector3Extensions
    {
        /// <summary>
        /// Absolute per-component tolerance used by the WithinEpsilon helpers.
        /// </summary>
        public const float Tolerance = 0.0001f;

        public static bool WithinEpsilon (this float f, float s, float tol = Tolerance)
        {
            return SharpDX.MathUtil.WithinEpsilon(f, s, tol);
        }

        /// <summary>
        /// True only when all three components differ by no more than tol.
        /// </summary>
        public static bool WithinEpsilon (this ref Vector3 f, ref Vector3 s, float tol = Tolerance)
        {
            return SharpDX.MathUtil.WithinEpsilon(f.X, s.X, tol) && SharpDX.MathUtil.WithinEpsilon(f.Y, s.Y, tol) && SharpDX.MathUtil.WithinEpsilon(f.Z, s.Z, tol);
        }
        /// <summary>
        /// Intersects two vectors
        /// </summary>
        /// <param name="v1Base">Base of first vector</param>
        /// <param name="v1Dir">Direction (NOT ENDPOINT) of first vector</param>
        /// <param name="v2Base">Base of second vector</param>
        /// <param name="v2Dir">Direction (NOT ENDPOINT) of second vector</param>
        /// <param name="v1Res">Calculated intersector (on the first vector)</param>
        /// <param name="v2Res">Calculated intersector (on the second vector)</param>
        /// <returns>False, if could not calculate intersector (colinear or equal vectors)</returns>
        public static bool IntersectTwoVectors (ref Vector3 v1Base, ref Vector3 v1Dir, ref Vector3 v2Base, ref Vector3 v2Dir, out Vector3 v1Res, out Vector3 v2Res)
        {
            // A zero direction cannot be normalized, so both results are zero and the call fails.
            if (v1Dir == Vector3.Zero || v2Dir == Vector3.Zero)
            {
                v1Res = v2Res = Vector3.Zero;
                return false;
            }

            var frsNrm = v1Dir;
            frsNrm.Normalize ();

            var scnNrm = v2Dir;
            scnNrm.Normalize ();

            // |cos| of one means parallel or antiparallel lines, which have no single
            // closest-point pair.
            if (SharpDX.MathUtil.IsOne(Math.Abs(Vector3.Dot (frsNrm, scnNrm))))
            {
                // Same or reversed vectors
                v1Res = v2Res = Vector3.Zero;
                return false;
            }

            // nrmCross is perpendicular to both lines; crossing it with each direction gives a
            // normal to the plane holding that line and the common perpendicular.
            var nrmCross = Vector3.Cross (frsNrm, scnNrm);
            var vNormFrs = Vector3.Cross (frsNrm, nrmCross);
            var vNormScn = Vector3.Cross (scnNrm, nrmCross);

            // Each result is the closest point on its own line to the other line; for skew lines
            // the two points differ.
            v1Res = v1Base + (Vector3.Dot (v2Base - v1Base, vNormScn) / Vector3.Dot (frsNrm, vNormScn)) * frsNrm;
            v2Res = v2Base + (Vector3.Dot (v1Base - v2Base, vNormFrs) / Vector3.Dot (scnNrm, vNormFrs)) * scnNrm;

            return true;
        }
        /// <summary>
        /// Intersects three vectors in pairs
        /// </summary>
        /// <param name="v1Base">Base of first vector</param>
        /// <param name="v1Dir">Direction (NOT ENDPOINT) of first vector</param>
        /// <param name="v2Base">Base of second vector</param>
        /// <param name="v2Dir">Direction (NOT ENDPOINT) of second vector</param>
        /// <param name="v3Base">Base of third vector</param>
        /// <param name="v3Dir">Direction (NOT ENDPOINT) of third vector</param>
        /// <param name="center">Returns the mean of the calculated intersectors</param>
        /// <returns>False, if vectors do not lie in one plane or do not intersect in one point</returns>
        public static bool FindCenter (ref Vector3 v1Base, ref Vector3 v1Dir, ref Vector3 v2Base, ref Vector3 v2Dir, ref Vector3 v3Base, ref Vector3 v3Dir, out Vector3 center)
        {
            // A nonzero triple product means the three directions are not coplanar. This uses an
            // exact zero test with no scale, so long directions amplify rounding.
            if (!MathUtil.IsZero(Vector3.Dot(v1Dir, Vector3.Cross(v2Dir, v3Dir))))
            {
                center = Vector3.Zero;
                return false;
            }

            Vector3 v1Res, v2Res;

            if (!IntersectTwoVectors(ref v1Base, ref v1Dir, ref v2Base, ref v2Dir, out v1Res, out v2Res))
            {
                center = Vector3.Zero;
                return false;
            }

            // Exact float equality: the lines must meet at the same point, not just come close, or
            // the call fails.
            if (v1Res != v2Res)
            {
                center = Vector3.Zero;
                return false;
            }

            Vector3 v1Res_, v3Res;

            if (!IntersectTwoVectors(ref v2Base, ref v2Dir, ref v3Base, ref v3Dir, out v1Res_, out v3Res))
            {
                center = Vector3.Zero;
                return false;
            }

            if (v1Res_ != v3Res)
            {
                center = Vector3.Zero;
                return false;
            }

            Vector3 v1Res__, v3Res_;

            if (!IntersectTwoVectors(ref v1Base, ref v1Dir, ref v3Base, ref v3Dir, out v1Res__, out v3Res_))
            {
                center = Vector3.Zero;
                return false;
            }

            if (v1Res__ != v3Res_)
            {
                center = Vector3.Zero;
                return false;
            }

            if (!WithinEpsilon(ref v1Res, ref v1Res_) || !WithinEpsilon(ref v1Res, ref v1Res__))
            {
                center = Vector3.Zero;
                return false;
            }

            // Averages one point from each pair; these can only be identical once the equality
            // checks pass.
            center = (v1Res + v1Res_ + v3Res_) / 3.0f;
            return true;
        }
    }
}
