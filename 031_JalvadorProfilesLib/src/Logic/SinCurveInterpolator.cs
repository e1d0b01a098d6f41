/*
 * Samples a sine-shaped move as an array of evenly spaced points over normalized x from 0 to 1,
 * rising by the sector's distance from its start height. Each point carries position, speed,
 * acceleration and jerk, and the logical x maximum is set afterwards.
 */
using System;
using System.Collections.Generic;

using ProfilePoint = Jalvador.ProfilesLib.Models.ProfilePoint;
using SinCurve = Jalvador.ProfilesLib.Models.SinCurve;
using ProfilePointType = Jalvador.ProfilesLib.Models.ProfilePointType;
using ImportPoint = Jalvador.ProfilesLib.Models.ImportPoint;
using ProfileControlPoint = Jalvador.ProfilesLib.Models.ProfileControlPoint;

namespace Jalvador.ProfilesLib.Logic
{
    internal class SinCurveInterpolator : CurveInterpolatorBase<SinCurve>
    {
        public SinCurveInterpolator(SinCurve sector) : base(sector)
        {
        }

        protected override void Generate(ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints)
        {
            // This curve returns no control points.
            controlPoints = null;

            double dist = _sector.Values.Distance;
            uint pointCount = _sector.Values.Points;
            double start_y = _sector.Values.Start_y;

            positions = new ProfilePoint[pointCount];
            // Example: five points give x = 0, 0.25, 0.5, 0.75, 1. At x = 0.5 the angle is π, so
            // position is start_y + dist/2 and speed is 2·dist.
            for (uint i = 0; i < pointCount; i++)
            {
                // Calculates the position of this point in x :
                double x = (double)i / (pointCount - 1);  // From 0 up to 1.0

                double angle = 2.0 * Math.PI * x;
                // Speed, acceleration and jerk are successive derivatives of this position with
                // respect to normalized x.
                double position = start_y + dist * (x - Math.Sin(angle) / (2.0 * Math.PI));    // Position of the sine shaped move
                double speed = (dist * (1.0 - Math.Cos(angle)));                  // Speed
                double acceleration = (dist * 2.0 * Math.PI * Math.Sin(angle));   // Acceleration
                double jerk = (dist * Math.Pow(2.0 * Math.PI, 2.0) * Math.Cos(angle));        // Derivation of the acceleration
                positions[i] = new ProfilePoint(
                        x, this,
                        position, speed, acceleration, jerk
                );
            }

            // The maximum logical x comes from the sector and its move, not from the sampled
            // points.
            MaxLogicalX = ProfileHorizontalDimension.FindMaxValue(_sector, _sector.Move);
        }
    }
}
