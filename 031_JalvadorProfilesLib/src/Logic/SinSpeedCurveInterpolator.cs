/*
 * Samples a sine-shaped speed curve into evenly spaced points over normalized x from 0 to 1, then
 * sets the logical maximum from the curve's movement.
 */
using System;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class SinSpeedCurveInterpolator : CurveInterpolatorBase<SinSpeedCurve>
    {
        public SinSpeedCurveInterpolator(SinSpeedCurve sector)
            : base(sector)
        {
        }

        protected override void Generate(ref ProfilePoint[] positions, ref System.Collections.Generic.IEnumerable<ProfileControlPoint> controlPoints)
        {
            // This replaces the base class's empty default, so ControlPoints returns null for this
            // curve.
            controlPoints = null;

            uint cycles = _sector.Values.Points;
            double dwell_distance = _sector.Values.Base_dist, accel_distance = _sector.Values.Excite_dist;
            double start_position = _sector.Values.Start_y;

            positions = new ProfilePoint[cycles];
            for (uint x = 0; x < cycles; x++)
            {
                // With 5 points, xp takes the values 0, 0.25, 0.5, 0.75 and 1. A single point
                // gives 0/0, which is NaN. Zero points skips the loop and leaves an empty array.
                double xp = (double)x / (double)(cycles - 1);
                double a = (2 * Math.PI) * xp;
                // Each value after xp is the derivative of the one before it with respect to xp.
                // At xp = 0.5, for example, the position is start + 0.5·dwell + 0.5·accel and the
                // velocity is dwell + 2·accel.
                positions[x] = new ProfilePoint(
                    xp, this,
                    start_position + (dwell_distance * xp) + (accel_distance * (xp - Math.Sin(a) / 2 / Math.PI)),
                    dwell_distance + (accel_distance * (1 - Math.Cos(a))),
                    (accel_distance * 2 * Math.PI * Math.Sin(a)),
                    (accel_distance * Math.Pow(2 * Math.PI, 2) * Math.Cos(a)));
            }

            // Only the maximum is set here; MinLogicalX keeps its current value, 0 unless
            // something else has set it.
            MaxLogicalX = CurveInterpolatorBase<SinSpeedCurve>.ProfileHorizontalDimension.FindMaxValue(_sector, _sector.Move);
        }
    }
}
