/*
 * Builds the table for a move that accelerates along a sine ramp, cruises at constant speed, and
 * decelerates along a sine ramp, covering BaseDistance over x = 0..1. Generate sets the ramp ends
 * from LeadIn and LeadOut, solves a 6x6 linear system for slopes c0, c1, c2 and offsets k0, k1,
 * k2, and uses them in Interpolate for the sampled points and the sine control points. Unlike the
 * offset variant, the solved coefficients themselves go into the Formulae program, so the emitted
 * code has no solver.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.CodeGeneration;
using Jalvador.ProfilesLib.Controllers;

namespace Jalvador.ProfilesLib
{
    #region [output generator class]

    internal class SinConstCurveOutputGenerator : OutputGeneratorBase<SinConstCurveSector>
        {
            #region [fields]

            /// <summary>
            /// Placeholders {2} and {3} hold the C# x0 and x1 (named x1 and x2 here), {4} to {9}
            /// hold c0, c1, c2, k0, k1 and k2, and {10} holds the table start.
            /// </summary>
            private const string formulaeTemplate = @"tablestart={10}
points = {0}
start_y = {1}
x1 = {2}
x2 = {3}
c0 = {4}
c1 = {5}
c2 = {6}
k0 = {7}
k1 = {8}
k2 = {9}
' create the table points
FOR i = 0 TO (points - 1)
 x = i / (points - 1)
 IF x < x1 THEN
  TABLE(tablestart + i,start_y + (x - x1 / PI * SIN(PI * x / x1)) * c0 + k0)
 ELSE
  IF x < x2 THEN
   TABLE(tablestart + i,start_y + c1 * x + k1)
  ELSE
   y = (1 - x2) / PI * SIN(PI + PI * (x - x2) / (1 - x2))
   TABLE(tablestart + i,(x  - y )* c2 + k2 + start_y)
  ENDIF
 ENDIF
NEXT i
";

            #endregion

            #region [constructors]

            public SinConstCurveOutputGenerator(SinConstCurveSector sector, bool generatePoints)
                : base(sector, new OutputType[] { OutputType.Points, OutputType.Formulae, OutputType.FlexLink })
            {
                if (generatePoints)
                    this.Update();
            }

            #endregion

            #region [private methods]

            /// <summary>
            /// Each segment has the form (x - w/PI * sin(phi)) * c + k, so the speed (1 - cos phi)
            /// * c is 0 at x = 0 and x = 1 and peaks at 2c where the phase reaches PI.
            /// </summary>
            private void Interpolate(double x, out double position, out double speed, out double acceleration,
                double x0, double x1, double start_y, double c0, double k0, double c1, double k1, double c2, double k2)
            {
                if (x < x0)
                {
                    var phi = (Math.PI * x / x0);
                    position = start_y + (x - x0 / Math.PI * Math.Sin(phi)) * c0 + k0;
                    speed = (1 - Math.Cos(phi)) * c0;
                    acceleration = c0 * Math.PI / x0 * Math.Sin(phi);
                }
                else if (x < x1)
                {
                    position = start_y + c1 * x + k1;
                    speed = c1;
                    acceleration = 0;
                }
                else
                {
                    // The phase runs from PI at x1 to 2*PI at x = 1, which makes this the falling
                    // half of the speed bump.
                    var phi = (Math.PI + Math.PI * (x - x1) / (1 - x1));
                    position = start_y + (x - (1 - x1) / Math.PI * Math.Sin(phi)) * c2 + k2;
                    speed = (1 - Math.Cos(phi)) * c2;
                    acceleration = c2 * Math.PI / (1 - x1) * Math.Sin(phi);
                }
            }

            #endregion

            #region [OutputGeneratorBase overriden methods]

            protected override void Generate(SinConstCurveSector sector, ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints, ref Dictionary<OutputType, ICommandCodeOutput> outputs)
            {
                controlPoints = null;
                var tableLength = sector.TableLength;
                var offset = sector.Offset;
                // LeadOut is measured back from the end, so LeadIn 25 and LeadOut 25 give x0 =
                // 0.25 and x1 = 0.75.
                var x0 = sector.LeadIn / 100.0;
                var x1 = 1 - sector.LeadOut / 100.0;

                // Unknowns are c0, c1, c2, k0, k1 and k2 in that order. Row 0 sets the end
                // position c2 + k2 to BaseDistance, rows 1 and 2 join the positions at x0 and x1,
                // row 3 sets k0 = 0 so the move starts at 0, and rows 4 and 5 give c1 = 2*c0 and
                // c1 = 2*c2 so the speed joins.
                var a_in = LinearAlgebra.CreateSquareMatrix<double>(6);

                a_in[0][2] = 1.0;
                a_in[0][5] = 1.0;

                a_in[1][0] = -x0;
                a_in[1][1] = x0;
                a_in[1][3] = -1.0;
                a_in[1][4] = 1.0;

                a_in[2][1] = -x1;
                a_in[2][2] = x1;
                a_in[2][4] = -1.0;
                a_in[2][5] = 1.0;

                a_in[3][3] = 1.0;

                a_in[4][0] = 2.0;
                a_in[4][1] = -1.0;

                a_in[5][1] = -1.0;
                a_in[5][2] = 2.0;
                var b_in = LinearAlgebra.CreateVector<double>(6);
                b_in[0] = sector.BaseDistance;

                var x_out = LinearAlgebra.CreateVector<double>(6);
                // Example: x0 = 0.25, x1 = 0.75, and BaseDistance 15 give c0 = 10, c1 = 20, c2 =
                // 10, k0 = 0, k1 = -2.5 and k2 = 5; both sides give 2.5 at x0 and 12.5 at x1, and
                // 15 at x = 1.
                LinearAlgebra.SolveSystemOfLinearEquations(a_in, b_in, x_out);
                var c0 = x_out[0];
                var c1 = x_out[1];
                var c2 = x_out[2];
                var k0 = x_out[3];
                var k1 = x_out[4];
                var k2 = x_out[5];

                outputs = new Dictionary<OutputType, ICommandCodeOutput>();
                outputs.Add(OutputType.Points, new PointsCodeOutput(sector));
                outputs.Add(OutputType.Formulae, new FormulaeCodeOutput(sector, BasicCodeHelper.FormatFormulae(formulaeTemplate, tableLength, offset, x0, x1, c0, c1, c2, k0, k1, k2, sector.TableStart)));
                outputs.Add(OutputType.FlexLink, new FlexLinkCodeOutput(sector, 0.0, sector.BaseDistance, 0.0, 0.0, sector.LeadIn, sector.LeadOut));

                positions = new ProfilePoint[tableLength];

                for (uint i = 0; i < tableLength; ++i)
                {
                    var x = (double)i / (tableLength - 1);
                    double y, v, a;
                    Interpolate(x, out y, out v, out a,
                        x0, x1, offset, c0, k0, c1, k1, c2, k2);
                    positions[i] = new ProfilePoint(x, this, y, v, a);
                }

                // Only sine control points are updated; the full list is returned afterwards.
                foreach (var controlPoint in sector.ControlPoints.OfType<BaseSinCurveControlPoint>())
                {
                    double y, v, a;
                    Interpolate(controlPoint.RelativeX, out y, out v, out a,
                        x0, x1, offset, c0, k0, c1, k1, c2, k2);
                    controlPoint.Set(y, v, a);
                }
                controlPoints = sector.ControlPoints;

                MaxTablePointValue = ProfileHorizontalDimension.FindMaxValue(sector, sector.Move);
            }

            #endregion
        }

    #endregion
}
