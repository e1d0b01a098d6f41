/*
 * Samples an offset sine profile and writes exact values into the curve's control points. Before
 * X0 the position holds at Start_y. Between X0 and X1 it moves with a full-cosine speed bump. From
 * X1 on it holds at Start_y plus Distance. Generate evaluates Interpolate at evenly spaced x
 * values on [0, 1] and at each control point's T, then sets MaxLogicalX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class OffsetSinCurveInterpolator : CurveInterpolatorBase<OffsetSinCurve>
    {
        public OffsetSinCurveInterpolator(OffsetSinCurve sector) : base(sector)
        { }

        /// <summary>
        /// Within the blend z runs from 0 to 2π. Speed a(1 - cos z) is therefore zero at both ends
        /// and peaks at 2a in the middle. Position only meets the flat parts if x0·a + c = 0 and
        /// x1·a + c = distance. The middle branch can only be reached when x1 &gt; x0, so its
        /// divisions by x1 - x0 never see zero.
        /// </summary>
        void Interpolate(double x, out double position, out double speed, out double acceleration, out double jerk, double x0, double x1, double start_y, double a, double c, double distance)
        {
            if (x < x0)
            {
                position = start_y;
                speed = 0;
                acceleration = 0;
                jerk = 0;
                return;
            }

            if (x < x1)
            {
                double z = 2 * Math.PI * (x - x0) / (x1 - x0);

                position = start_y + (x - (x1 - x0) * Math.Sin(z) / 2 / Math.PI) * a + c;
                speed = (1 - Math.Cos(z)) * a;
                acceleration = 2 * Math.PI * a * Math.Sin(z) / (x1 - x0);
                jerk = a * Math.Pow(2 * Math.PI / (x1 - x0), 2) * Math.Cos(z);
                return;
            }

            position = start_y + distance;
            speed = 0;
            acceleration = 0;
            jerk = 0;
            return;
        }

        protected override void Generate(ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints)
        {
            controlPoints = null;
            uint points = _sector.Values.Points;
            double start_y = _sector.Values.Start_y;
            double x0 = _sector.Values.X0;
            double x1 = _sector.Values.X1;
            double distance = _sector.Values.Distance;
            double a = _sector.Values.A;
            double c = _sector.Values.C;

            positions = new ProfilePoint[points];
            for (uint i = 0; i < points; ++i)
            {
                // Spacing is 1/(points - 1): five points give x = 0, 0.25, 0.5, 0.75, 1. Zero
                // points leave an empty array.
                double t = (double)i / (double)(points - 1);
                double y0, y1, y2, y3;
                Interpolate(t, out y0, out y1, out y2, out y3, x0, x1, start_y, a, c, distance);

                positions[i] = new ProfilePoint(t, this, y0, y1, y2, y3);
            }

            // Control points of other types stay as they are, but the whole collection is still
            // returned.
            foreach (var x in _sector.ControlPoints.OfType<BaseSinCurveControlPoint>())
            {
                double y0, y1, y2, y3;
                Interpolate(x.T, out y0, out y1, out y2, out y3, x0, x1, start_y, a, c, distance);
                x.Set(y0, y1, y2, y3);
            }
            controlPoints = _sector.ControlPoints;

            MaxLogicalX = ProfileHorizontalDimension.FindMaxValue(_sector, _sector.Move);
        }
    }
}
