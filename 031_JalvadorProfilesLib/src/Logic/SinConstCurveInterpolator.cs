using System;
using System.Collections.Generic;
using System.Linq;

using ProfilePoint = Jalvador.ProfilesLib.Models.ProfilePoint;
using SinConstCurve = Jalvador.ProfilesLib.Models.SinConstCurve;
using BaseSinCurveControlPoint = Jalvador.ProfilesLib.Models.BaseSinCurveControlPoint;
using ProfileControlPoint = Jalvador.ProfilesLib.Models.ProfileControlPoint;

namespace Jalvador.ProfilesLib.Logic
{
    internal class SinConstCurveInterpolator : CurveInterpolatorBase<SinConstCurve>
    {
        public SinConstCurveInterpolator(SinConstCurve sector) : base(sector)
        {
        }

        /// <summary>
        /// Normalised x from 0 to 1: sine ramp on [0,x0), constant speed on [x0,x1), sine ramp down
        /// on [x1,1]. The constants come precomputed from Values.
        /// </summary>
        private void Interpolate(double x, out double position, out double speed, out double acceleration, out double jerk, 
            double x0, double x1, 
            double start_y, 
            double c0, double k0,
            double c1, double k1,
            double c2, double k2)
        {
            // Any x below x0 uses the first ramp; no lower bound is checked.
            if (x < x0)
            {
                // First, pick up the pure sinus shape slice (y= A0 * Sin(w * x) + B0):
                double angle = Math.PI * x / x0;

                // Position (Y) value:
                position = start_y + (x - x0 / Math.PI * Math.Sin(angle)) * c0 + k0;
                // Speed value:
                speed = ((1.0 - Math.Cos(angle))) * c0;
                // Acceleration value:
                acceleration = (c0 * Math.PI / x0 * Math.Sin(angle));
                // Jerk value:
                jerk = (c0 * Math.Pow(Math.PI / x0, 2.0) * Math.Cos(angle));
                return;
            }
            if (x < x1)
            {
                // Then, pick up the linear shape slice (y= A1 * x + B1): 
                // Position (Y) value:
                position = start_y + c1 * x + k1;
                // Speed value:
                speed = c1;
                // Acceleration value:
                acceleration = 0.0;
                // Jerk value:
                jerk = 0.0;
                return;
            }
            else
            {
                // Finally, pick up the pure sinus shape slice (y= A2 * Sin(w * x) + B2):
                double angle = Math.PI + Math.PI * (x - x1) / (1.0 - x1);
                // Position (Y) value:
                position = start_y + (x - (1.0 - x1) / Math.PI * Math.Sin(angle)) * c2 + k2;
                // Speed value:
                speed = ((1.0 - Math.Cos(angle))) * c2;
                // Acceleration value:
                acceleration = (c2 * Math.PI / (1.0 - x1) * Math.Sin(angle));
                // Jerk value:
                jerk = (c2 * Math.Pow(Math.PI / (1.0 - x1), 2.0) * Math.Cos(angle));
                return;
            }
        }

        protected override void Generate(ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints)
        {
            controlPoints = null;

            // Refreshes the derived constants before they are read below.
            _sector.Values.Update();

            uint pointCount = _sector.Values.Points;
            double start_y = _sector.Values.Start_y;
            
            // Get calculated values :
            double x0 = _sector.Values.X0;
            double x1 = _sector.Values.X1;
            double c0 = _sector.Values.C0;
            double c1 = _sector.Values.C1;
            double c2 = _sector.Values.C2;
            double k0 = _sector.Values.K0;
            double k1 = _sector.Values.K1;
            double k2 = _sector.Values.K2;

            positions = new ProfilePoint[pointCount];

            for (uint i = 0; i < pointCount; i++)
            {
                // Calculates the position of this point in x :
                double x = (double)i / (pointCount - 1);  // From 0 up to 1.0

                double position, speed, acceleration, jerk;

                Interpolate(x, out position, out speed, out acceleration, out jerk, x0, x1, start_y, c0, k0, c1, k1, c2, k2);

                positions[i] = new ProfilePoint(
                    x, this,
                    position, speed, acceleration, jerk
                );
            }

            // Evaluate points :
            foreach (BaseSinCurveControlPoint cp in _sector.ControlPoints.OfType<BaseSinCurveControlPoint>())
            {
                double position, speed, acceleration, jerk;
                // Control points are evaluated at their own T, so they match the curve exactly and
                // are not snapped to the sample grid.
                Interpolate(cp.T, out position, out speed, out acceleration, out jerk, x0, x1, start_y, c0, k0, c1, k1, c2, k2);

                cp.Set(position, speed, acceleration, jerk);
            }

            controlPoints = _sector.ControlPoints;

            // Then find the maximum X :
            MaxLogicalX = ProfileHorizontalDimension.FindMaxValue(_sector, _sector.Move);
        }
    }
}
