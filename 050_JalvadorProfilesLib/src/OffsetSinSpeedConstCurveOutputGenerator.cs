/*
 * Builds the table for a curve that rides on a linear base ramp and adds an excitation in five
 * segments: idle, sine speed rise, constant speed, sine speed fall, and idle. Generate turns the
 * sector's percentages into breakpoints x1 to x4 on the 0..1 axis and solves a 5x5 linear system
 * for c1, c2, c3, k2 and k3. Those coefficients feed Interpolate for both the sampled table and
 * the sector's sine control points. The Formulae output instead embeds only the raw inputs, and
 * the emitted program repeats the same solve itself.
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

    internal class OffsetSinSpeedConstCurveOutputGenerator : OutputGeneratorBase<OffsetSinSpeedConstCurveSector>
        {
            #region [fields]

            /// <summary>
            /// Controller program text whose numbered placeholders are filled in order by the
            /// FormatFormulae call in Generate ({0} length through {8} table start). It rebuilds
            /// the same matrix as Generate, solves it by Gaussian elimination with row swaps and
            /// back substitution, then writes one TABLE entry per point. Any change to the matrix
            /// in Generate must be repeated here.
            /// </summary>
            private const string formulaeTemplate = @"tablestart={8}
points = {0}
start_y = {1}
x1 = {2}
x2 = {3}
x3 = {4}
x4 = {5}
basedist = {6}
excitedist = {7}

' calculate constants
excite = x4 - x1

n = 5

' fill input arrays to solve system of linear equations
DIM a_in AS FLOAT(5,5)
DIM b_in AS FLOAT(5)
DIM x_out AS FLOAT(5)

a_in(0,2) = 2 * (x4 - x3)
a_in(0,4) = 1.0

a_in(1,0) = x2 - x1
a_in(1,1) = -x2
a_in(1,3) = -1.0

a_in(2,1) = x3
a_in(2,2) = -(x4 - x3)
a_in(2,3) = 1.0
a_in(2,4) = -1.0

a_in(3,0) = 2.0
a_in(3,1) = -1.0

a_in(4,1) = 1.0
a_in(4,2) = -2.0

b_in(0) = excitedist

swap = 0.0
accumulated = 0.0
pivot = 0.0

' prepare pivots
FOR i = 0 TO n - 1

	' if the pivot value is 0 then find a valid pivot
	IF a_in(i,i) = 0.0 THEN

		foundpivot = FALSE
		' find a new pivot
		FOR j = i + 1 TO n-1

			' if this row is a valid pivot then swap rows
			IF a_in(j,i) <> 0.0 THEN

				' swap this row
				FOR k = 0 TO n-1
					swap = a_in(i,k)
					a_in(i,k) = a_in(j,k)
					a_in(j,k) = swap
				NEXT k

				swap = b_in(i)
				b_in(i) = b_in(j)
				b_in(j) = swap
				foundpivot = TRUE
				'break
				j = n
			ENDIF
		NEXT j

		IF foundpivot = FALSE THEN
			PRINT ""Provided system has a zero equation""
			STOP
		ENDIF
	ENDIF

	' divide by the pivot
	FOR j = i + 1 TO n - 1

		IF j < n THEN

			' calculate the pivot value
			pivot = a_in(j,i) / a_in(i,i)

			' process this vector if the pivot is not zero
			IF pivot <> 0 THEN

				FOR k = 0 TO n - 1
					' calculate this value
					a_in(j,k) = a_in(j,k) - a_in(i,k) * pivot
				NEXT k

				b_in(j) = b_in(j) - b_in(i) * pivot
			ENDIF
		ENDIF

	NEXT j
NEXT i

' back substitution for coefficients
FOR i = (n - 1) TO 0 STEP -1
		' initialise accumulator
		accumulated = b_in(i)

		'accumulate the values
		FOR j = i + 1 TO n-1
			IF j < n THEN
				accumulated = accumulated - a_in(i,j) * x_out(j)
			ENDIF
		NEXT j

		' generate this constant
		x_out(i) = accumulated / a_in(i,i)
NEXT i

c1 = x_out(0)
c2 = x_out(1)
c3 = x_out(2)
k2 = x_out(3)
k3 = x_out(4)

' create the table points
FOR i = 0 TO (points-1)
	x = i / (points-1)
	IF x < x1 THEN
		y = 0.0
	ELSE
		IF x < x2 THEN
			factor = PI / (x2 - x1)
			theta = (x - x1) * factor
			y = c1 / factor * (theta - sin(theta))
		ELSE
			IF x < x3 THEN
				y = c2 * x + k2
			ELSE
				IF x < x4 THEN
					factor = PI / (x4 - x3)
					theta = PI + (x - x3) * factor
					y = c3 / factor * (theta - sin(theta)) + k3
				ELSE
					y = excitedist
				ENDIF
			ENDIF
		ENDIF
	ENDIF
	TABLE(tablestart + i,start_y + x * basedist + y)
NEXT i
";
            #endregion

            #region [constructors]

            /// <summary>
            /// Passing false skips the initial Update, so no points exist until Update is called.
            /// </summary>
            public OffsetSinSpeedConstCurveOutputGenerator(OffsetSinSpeedConstCurveSector sector, bool generatePoints)
                : base(sector, new OutputType[] { OutputType.Points, OutputType.Formulae, OutputType.FlexLink })
            {
                if (generatePoints)
                    this.Update();
            }

            #endregion

            #region [private methods]

            /// <summary>
            /// Returns position, speed (dy/dx) and acceleration at relative x, using the
            /// coefficients solved in Generate; every segment adds the linear base term x *
            /// basedist and its speed basedist.
            /// </summary>
            private void Interpolate(double x, out double position, out double speed, out double acceleration,
                double x1, double x2, double x3, double x4, double start_y, double basedist, double excitedist,
                double c1, double c2, double c3, double k2, double k3)
            {
                var y0 = x * basedist;
                var v0 = basedist;

                if (x < x1)
                {
                    position = start_y + y0;
                    speed = v0;
                    acceleration = 0;
                }
                else if (x < x2)
                {
                    // The phase runs from 0 to PI across x1..x2, so the extra speed c1(1 - cos)
                    // rises from 0 to 2*c1, which matches the constant-segment speed c2.
                    var factor = Math.PI / (x2 - x1);
                    var theta = (x - x1) * factor;
                    position = start_y + y0 + c1 / factor * (theta - Math.Sin(theta));
                    speed = v0 + c1 * (1 - Math.Cos(theta));
                    acceleration = c1 * factor * Math.Sin(theta);
                }
                else if (x < x3)
                {
                    position = start_y + y0 + c2 * x + k2;
                    speed = v0 + c2;
                    acceleration = 0;
                }
                else if (x < x4)
                {
                    var factor = Math.PI / (x4 - x3);
                    // The phase runs from PI to 2*PI, so the extra speed falls from 2*c3 to 0 and
                    // the acceleration sin term is negative, giving deceleration.
                    var theta = Math.PI + (x - x3) * factor;
                    position = start_y + y0 + c3 / factor * (theta - Math.Sin(theta)) + k3;
                    speed = v0 + c3 * (1 - Math.Cos(theta));
                    acceleration = c3 * factor * Math.Sin(theta);
                }
                else
                {
                    // This equals the linear base plus the full excitation, matching the end of
                    // the previous segment through the row 0 equation.
                    position = start_y + excitedist + basedist * x;
                    speed = v0;
                    acceleration = 0;
                }
            }

            #endregion

            #region [OutputGeneratorBase overriden methods]

            protected override void Generate(OffsetSinSpeedConstCurveSector sector, ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints, ref Dictionary<OutputType, ICommandCodeOutput> outputs)
            {
                controlPoints = null;

                // extract some values we're interested in
                var tableLength = sector.TableLength;
                var offset = sector.Offset;
                // Example: IdleIn 10, IdleOut 10, LeadIn 25, LeadOut 25 give x1 = 0.1, x4 = 0.9,
                // excite = 0.8, x2 = 0.1 + 0.2 = 0.3, and x3 = 0.9 - 0.2 = 0.7.
                var x1 = sector.IdleIn / 100.0;
                var x4 = 1 - sector.IdleOut / 100.0;
                var excite = x4 - x1;
                var x2 = x1 + excite * sector.LeadIn / 100.0;
                var x3 = x4 - excite * sector.LeadOut / 100.0;
                var baseDist = sector.BaseDistance;
                var excitedist = sector.ExcitationDistance;

                // Unknowns are c1, c2, c3, k2 and k3 in that order. Row 0 fixes the position at x4
                // to excitedist, rows 1 and 2 join the positions at x2 and x3, row 3 gives c2 =
                // 2*c1 (speed joins at x2), and row 4 gives c2 = 2*c3 (speed joins at x3).
                var a_in = LinearAlgebra.CreateSquareMatrix<double>(5);
                var b_in = LinearAlgebra.CreateVector<double>(5);
                var x_out = LinearAlgebra.CreateVector<double>(5);

                a_in[0][2] = 2.0 * (x4 - x3);
                a_in[0][4] = 1.0;

                a_in[1][0] = x2 - x1;
                a_in[1][1] = -x2;
                a_in[1][3] = -1.0;

                a_in[2][1] = x3;
                a_in[2][2] = -(x4 - x3);
                a_in[2][3] = 1.0;
                a_in[2][4] = -1.0;

                a_in[3][0] = 2.0;
                a_in[3][1] = -1.0;

                a_in[4][1] = 1.0;
                a_in[4][2] = -2.0;

                b_in[0] = excitedist;

                // With the example breakpoints and excitedist 12, the solution is c1 = 10, c2 =
                // 20, c3 = 10, k2 = -4 and k3 = 8; both sides at x2 give 2, both sides at x3 give
                // 10, and the value at x4 is 0.4 * 10 + 8 = 12.
                LinearAlgebra.SolveSystemOfLinearEquations(a_in, b_in, x_out);

                var c1 = x_out[0];
                var c2 = x_out[1];
                var c3 = x_out[2];
                var k2 = x_out[3];
                var k3 = x_out[4];

                // The keys match the three output types passed to the base constructor.
                outputs = new Dictionary<OutputType, ICommandCodeOutput>();
                outputs.Add(OutputType.Points, new PointsCodeOutput(sector));
                outputs.Add(OutputType.Formulae, new FormulaeCodeOutput(sector,
                    BasicCodeHelper.FormatFormulae(formulaeTemplate,
                    tableLength, offset, x1, x2, x3, x4, baseDist, excitedist, sector.TableStart)));
                outputs.Add(OutputType.FlexLink, new FlexLinkCodeOutput(sector,
                    baseDist, excitedist,
                    sector.IdleIn, sector.IdleOut,
                    sector.LeadIn, sector.LeadOut));

                positions = new ProfilePoint[tableLength];

                for (uint i = 0; i < tableLength; ++i)
                {
                    // With two or more points, samples run evenly from 0 to 1 inclusive; for
                    // example, 5 points give 0, 0.25, 0.5, 0.75 and 1.
                    var x = (double)i / (tableLength - 1);
                    double y, v, a;
                    Interpolate(x, out y, out v, out a,
                        x1, x2, x3, x4, offset, baseDist, excitedist,
                        c1, c2, c3, k2, k3);
                    positions[i] = new ProfilePoint(x, this, y, v, a);
                }

                // Only sine control points are re-evaluated at their own RelativeX, but the whole
                // sector list is handed back.
                foreach (var controlPoint in sector.ControlPoints.OfType<BaseSinCurveControlPoint>())
                {
                    double y, v, a;
                    Interpolate(controlPoint.RelativeX, out y, out v, out a,
                        x1, x2, x3, x4, offset, baseDist, excitedist,
                        c1, c2, c3, k2, k3);
                    controlPoint.Set(y, v, a);
                }
                controlPoints = sector.ControlPoints;

                MaxTablePointValue = ProfileHorizontalDimension.FindMaxValue(sector, sector.Move);
            }

            #endregion
        }

    #endregion
}
