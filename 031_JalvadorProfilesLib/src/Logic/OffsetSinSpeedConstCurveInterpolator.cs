/*
 * Samples a profile that runs at base speed Basedist plus an extra excitation move of Excitedist.
 * The extra speed rises on [X1, X2] as a half cosine and stays constant on [X2, X3]. It then falls
 * back to zero on [X3, X4]. Generate first solves for the five coefficients that make position and
 * speed continuous across these breaks. It then samples evenly on [0, 1], evaluates every control
 * point's T and sets MaxLogicalX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class OffsetSinSpeedConstCurveInterpolator : CurveInterpolatorBase<OffsetSinSpeedConstCurve>
    {
        public OffsetSinSpeedConstCurveInterpolator(OffsetSinSpeedConstCurve sector) : base(sector)
        { }

        /// <summary>
        /// Outside the excitation the position is start_y plus basedist·x, with excitedist added
        /// after x4. The bounds are half-open, so x equal to x2 already uses the constant part.
        /// </summary>
        void Interpolate(double x, out double position, out double speed, out double acceleration, out double jerk, double x1, double x2, double x3, double x4, double start_y, double basedist, double excitedist, double c1, double c2, double c3, double k2, double k3)
        {
            var distance = x * basedist;
            var basedist_distance = basedist;

            if (x < x1)
            {
                position = start_y + distance;
                speed = basedist;
                acceleration = 0;
                jerk = 0;
            }
            else if (x < x2)
            {
                double y1 = Math.PI / (x2 - x1);
                double y2 = (x - x1) * y1;
                position = start_y + distance + c1 / y1 * (y2 - Math.Sin(y2));
                speed = basedist_distance + c1 * (1 - Math.Cos(y2)); ;
                acceleration = c1 * y1 * Math.Sin(y2);
                jerk = c1 * y1 * y1 * Math.Cos(y2);
            }
            else if (x < x3)
            {
                position = start_y + distance + c2 * x + k2;
                speed = basedist_distance + c2;
                acceleration = 0;
                jerk = 0;
            }
            else if (x < x4)
            {
                double y1 = Math.PI / (x4 - x3);
                // The phase starts at π, so the extra speed c3(1 - cos) begins at 2·c3 and reaches
                // zero at x4.
                double y2 = Math.PI + (x - x3) * y1;

                position = start_y + distance + c3 / y1 * (y2 - Math.Sin(y2)) + k3;
                speed = basedist_distance + c3 * (1 - Math.Cos(y2));
                acceleration = c3 * y1 * Math.Sin(y2);
                jerk = c3 * y1 * y1 * Math.Cos(y2);
            }
            else
            {
                position = start_y + excitedist + basedist * x;
                speed = basedist;
                acceleration = 0;
                jerk = 0;
            }
            return;
        }

        protected override void Generate(ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints)
        {
            controlPoints = null;
            uint points = _sector.Values.Points;
            double start_y = _sector.Values.Start_y;
            double x1 = _sector.Values.X1;
            double x4 = _sector.Values.X4;
            double x2 = _sector.Values.X2;
            double x3 = _sector.Values.X3;
            double basedist = _sector.Values.Basedist;
            double excitedist = _sector.Values.Excitedist;

            // Rows 3 and 4 match speeds: 2c1 = c2 at x2 and c2 = 2c3 at x3. Rows 1 and 2 match
            // positions at x2 and x3. Row 0 makes the extra distance at x4 equal excitedist. For
            // x1..x4 = 0.2, 0.4, 0.6, 0.8 and excitedist 1 the solution is c1 1.25, c2 2.5, c3
            // 1.25, k2 -0.75, k3 0.5.
            double[][] A = LinearAlgebra.CreateSquareMatrix<double>(5);
            double[] b = LinearAlgebra.CreateVector<double>(5);
            double[] x = LinearAlgebra.CreateVector<double>(5);
            A[0][2] = 2 * (x4 - x3);
            A[0][4] = 1;
            A[1][0] = x2 - x1;
            A[1][1] = -x2;
            A[1][3] = -1;
            A[2][1] = (x3);
            A[2][2] = -(x4 - x3);
            A[2][3] = 1;
            A[2][4] = -1;
            A[3][0] = 2;
            A[3][1] = -1;
            A[4][1] = 1;
            A[4][2] = -2;
            b[0] = excitedist;

            // The solution is read back from x in the order c1, c2, c3, k2, k3.
            LinearAlgebra.SolveSystemOfLinearEquations(A, b, x);

            double c1 = x[0];
            double c2 = x[1];
            double c3 = x[2];
            double k2 = x[3];
            double k3 = x[4];

            positions = new ProfilePoint[points];
            for (uint i = 0; i < points; ++i)
            {
                double t = (double)i / (double)(points - 1);
                double y0, y1, y2, y3;
                Interpolate(t, out y0, out y1, out y2, out y3, x1, x2, x3, x4, start_y, basedist, excitedist, c1, c2, c3, k2, k3);

                positions[i] = new ProfilePoint(t, this, y0, y1, y2, y3);
            }

            // Only BaseSinCurveControlPoint entries get values; the whole collection is returned
            // unchanged in its other entries.
            foreach (var x_ in _sector.ControlPoints.OfType<BaseSinCurveControlPoint>())
            {
                double y0, y1, y2, y3;
                Interpolate(x_.T, out y0, out y1, out y2, out y3, x1, x2, x3, x4, start_y, basedist, excitedist, c1, c2, c3, k2, k3);
                x_.Set(y0, y1, y2, y3);
            }
            controlPoints = _sector.ControlPoints;

            MaxLogicalX = ProfileHorizontalDimension.FindMaxValue(_sector, _sector.Move);
        }
    }
}
