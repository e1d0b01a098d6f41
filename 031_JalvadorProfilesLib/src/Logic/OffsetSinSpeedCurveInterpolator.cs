/*
 * Samples a profile that moves at constant speed Basedist with one full-cosine speed bump between
 * X0 and X1 adding Excitedist of extra travel. Generate evaluates Interpolate at evenly spaced x
 * on [0, 1] and at each control point's T, using A and C from the sector values. It then sets
 * MaxLogicalX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class OffsetSinSpeedCurveInterpolator : CurveInterpolatorBase<OffsetSinSpeedCurve>
    {
        public OffsetSinSpeedCurveInterpolator(OffsetSinSpeedCurve sector) : base(sector)
        { }

        /// <summary>
        /// Position stays continuous only if x0·a + c = 0 and x1·a + c = excitedist. For x0 = 0.25,
        /// x1 = 0.75 and excitedist 1 that gives a = 2 and c = -0.5. The extra speed then peaks at
        /// 2a = 4 at x = 0.5.
        /// </summary>
        void Interpolate(double x, out double position, out double speed, out double acceleration, out double jerk, double x0, double x1, double start_y, double basedist, double excitedist, double a, double c)
        {
            var distance = x * basedist;
            var basedist_distance = basedist;

            if (x < x0)
            {
                position = start_y + distance;
                speed = basedist;
                acceleration = 0;
                jerk = 0;
            }
            else if (x < x1)
            {
                double y1 = 2 * Math.PI * (x - x0) / (x1 - x0);
                position = start_y + distance + (x - (x1 - x0) * Math.Sin(y1) / 2 / Math.PI) * a + c;
                speed = basedist_distance + (1 - Math.Cos(y1)) * a;
                acceleration = 2 * Math.PI * a * Math.Sin(y1) / (x1 - x0);
                jerk = Math.Pow(2 * Math.PI / (x1 - x0), 2) * a * Math.Cos(y1);
            }
            else
            {
                // From x1 on, the full excitation distance is included and the speed is back to
                // basedist.
                position = start_y + excitedist + x * basedist;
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
            double x0 = _sector.Values.X0;
            double x1 = _sector.Values.X1;
            double basedist = _sector.Values.Basedist;
            double excitedist = _sector.Values.Excitedist;
            double a = _sector.Values.A;
            double c = _sector.Values.C;

            positions = new ProfilePoint[points];
            for (uint i = 0; i < points; ++i)
            {
                // Evenly spaced on [0, 1]; points = 3 gives 0, 0.5, 1.
                double x = (double)i / (double)(points - 1);
                double y0, y1, y2, y3;
                Interpolate(x, out y0, out y1, out y2, out y3, x0, x1, start_y, basedist, excitedist, a, c);

                positions[i] = new ProfilePoint(x, this, y0, y1, y2, y3);
            }

            // Writes the evaluated values into each sine control point in place before the
            // collection is returned.
            foreach (var x in _sector.ControlPoints.OfType<BaseSinCurveControlPoint>())
            {
                double y0, y1, y2, y3;
                Interpolate(x.T, out y0, out y1, out y2, out y3, x0, x1, start_y, basedist, excitedist, a, c);
                x.Set(y0, y1, y2, y3);
            }
            controlPoints = _sector.ControlPoints;

            MaxLogicalX = ProfileHorizontalDimension.FindMaxValue(_sector, _sector.Move);
        }
    }
}
