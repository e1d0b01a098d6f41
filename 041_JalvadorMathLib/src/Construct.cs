/*
 * Finds circle and sphere centres by reducing each problem to the intersection of three planes.
 * Intersect3Planes turns each point-and-normal pair into n·x = d with a unit normal, rejects
 * degenerate input, and solves the 3×3 system by Cramer's rule using Det3. The circle and sphere
 * methods only build perpendicular bisector planes, plus the circle's own plane, and pass them on.
 * Each failure path returns false with a zero vector.
 */
using System;

namespace Jalvador.MathLib
{
    public class Construct
    {
        /// <summary>
        /// Computes a 3×3 determinant by the rule of Sarrus: three products along the downward
        /// diagonals minus three along the upward ones.
        /// </summary>
        private static double Det3(double[][] mat)
        {
            return mat[0][0]*mat[1][1]*mat[2][2]
                   + mat[0][1]*mat[1][2]*mat[2][0]
                   + mat[0][2]*mat[1][0]*mat[2][1]
                   -
                   mat[0][2]*mat[1][1]*mat[2][0]
                   - mat[0][0]*mat[1][2]*mat[2][1]
                   - mat[0][1]*mat[1][0]*mat[2][2];
        }

        /// <summary>
        /// Returns false and DVector3.Zero when a normal has zero length, when any two normals are
        /// parallel, or when the system's determinant is zero.
        /// </summary>
        public static bool Intersect3Planes(
            DVector3 point1, DVector3 normal1, 
            DVector3 point2, DVector3 normal2,
            DVector3 point3, DVector3 normal3, 
            out DVector3 result)
        {
            if (DMathUtil.IsZero(normal1.Length()))
            {
                result = DVector3.Zero;
                return false;
            }
            DVector3 n1 = normal1;
            n1.Normalize();
            // With a unit normal, every point x on the plane satisfies n1·x = d1.
            double d1 = DVector3.Dot(n1, point1);
            if (DMathUtil.IsZero(normal2.Length()))
            {
                result = DVector3.Zero;
                return false;
            }
            DVector3 n2 = normal2;
            n2.Normalize();
            double d2 = DVector3.Dot(n2, point2);
            if (DMathUtil.IsZero(normal3.Length()))
            {
                result = DVector3.Zero;
                return false;
            }
            DVector3 n3 = normal3;
            n3.Normalize();
            double d3 = DVector3.Dot(n3, point3);
            // Parallel normals mean two planes either never meet or coincide, so there is no
            // single intersection point.
            if (DMathUtil.IsZero(DVector3.Cross(n1, n2).Length())
                || DMathUtil.IsZero(DVector3.Cross(n2, n3).Length())
                || DMathUtil.IsZero(DVector3.Cross(n3, n1).Length()))
            {
                result = DVector3.Zero;
                return false;
            }

            double[][] mat = new double[3][];

            for (int i = 0; i < 3; ++i)
                mat[i] = new double[3];

            mat[0][0] = n1.X; mat[0][1] = n1.Y; mat[0][2] = n1.Z;
            mat[1][0] = n2.X; mat[1][1] = n2.Y; mat[1][2] = n2.Z;
            mat[2][0] = n3.X; mat[2][1] = n3.Y; mat[2][2] = n3.Z;
            double D = Det3(mat);
            if (DMathUtil.IsZero(Math.Abs(D)))
            {
                result = DVector3.Zero;
                return false;
            }
            // Cramer's rule: replacing column 0 with the d terms gives x. For the planes x=1, y=2
            // and z=3, the matrix is the identity with D=1, and the replaced matrix has
            // determinant 1, so x=1.
            mat[0][0] = d1; mat[1][0] = d2; mat[2][0] = d3;
            var x = Det3(mat)/D;

            // The matrix is reused, so column 0 must be set back to the normals' X values before
            // column 1 takes the d terms for y.
            mat[0][0] = n1.X; mat[0][1] = d1;
            mat[1][0] = n2.X; mat[1][1] = d2;
            mat[2][0] = n3.X; mat[2][1] = d3;
            var y = Det3(mat) / D;

            // Column 1 is set back the same way before column 2 takes the d terms for z.
            mat[0][1] = n1.Y; mat[0][2] = d1;
            mat[1][1] = n2.Y; mat[1][2] = d2;
            mat[2][1] = n3.Y; mat[2][2] = d3;
            var z = Det3(mat)/D;

            result = new DVector3(x, y, z);
            return true;
        }

        /// <summary>
        /// Compute center of the circle defined by three points A, B and C.
        /// 
        /// The center is found by intersecting three planes:
        /// the plane through the mid point of AB with normal AB,
        /// the plane through the mid point of BC with normal BC,
        /// and the plane of the circle, through A with normal CrossProduct(AB, BC).
        /// </summary>
        public static bool CircleByThreePoints(DVector3 a, DVector3 b, DVector3 c, out DVector3 centre)
        {
            DVector3 ab = a - b;
            if (DMathUtil.IsZero(ab.Length()))
            {
                centre = DVector3.Zero;
                return false;
            }

            DVector3 bc = b - c;
            if (DMathUtil.IsZero(bc.Length()))
            {
                centre = DVector3.Zero;
                return false;
            }

            // A zero cross product means A, B and C are collinear, so no circle passes through
            // them.
            DVector3 n1 = DVector3.Cross(ab, bc);
            if (DMathUtil.IsZero(n1.Length()))
            {
                centre = DVector3.Zero;
                return false;
            }

            // For example, A=(1,0,0), B=(0,1,0) and C=(-1,0,0) give the planes x-y=0, x+y=0 and
            // z=0, which meet at the centre (0,0,0).
            return Intersect3Planes((a + b) / 2.0, ab, (b + c) / 2.0, bc, a, n1, out centre);
        }

        public static bool SphereByFourPoints(DVector3 a, DVector3 b, DVector3 c, DVector3 d, out DVector3 centre)
        {
            DVector3 ab = a - b;
            if (DMathUtil.IsZero(ab.Length()))
            {
                centre = DVector3.Zero;
                return false;
            }

            DVector3 bc = b - c;
            if (DMathUtil.IsZero(bc.Length()))
            {
                centre = DVector3.Zero;
                return false;
            }

            DVector3 cd = c - d;
            if (DMathUtil.IsZero(cd.Length()))
            {
                centre = DVector3.Zero;
                return false;
            }

            // The centre is equidistant from all four points, so it lies on the perpendicular
            // bisector planes of AB, BC and CD. Collinear or coplanar points make these normals
            // dependent, and Intersect3Planes then returns false.
            return Intersect3Planes((a + b) / 2.0, ab, (b + c) / 2.0, bc, (c + d) / 2.0, cd, out centre);
        }
    }
}
