/*
 * Builds the table for a linear base ramp plus one full-cycle sine speed bump that lifts the
 * position by the excitation distance between two breakpoints. Generate derives the breakpoints x0
 * and x1 from LeadIn and LeadOut, precomputes the slope a and the intercept c of the bump, and
 * passes them to Interpolate for the sampled table and for the sector's sine control points. The
 * Formulae output embeds the same inputs into a controller program that evaluates the curve
 * itself.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.CodeGeneration;
using Jalvador.ProfilesLib.Controllers;

namespace Jalvador.ProfilesLib
{
    #region [output generator class]

    internal class OffsetSinSpeedCurveOutputGenerator : OutputGeneratorBase<OffsetSinSpeedCurveSector>
        {
            #region [fields]

            /// <summary>
            /// Placeholders are filled in order from the FormatFormulae call: {2} and {3} are the
            /// C# x0 and x1, named x1 and x2 here, and a and c are recomputed in the same way as in
            /// Generate.
            /// </summary>
            private const string formulaeTemplate = @"tablestart={6}
points = {0}
start_y = {1}
x1 = {2}
x2 = {3}
basedist = {4}
excitedist = {5}
a = excitedist / (x2 - x1)
c = -excitedist * x1 / (x2 - x1)
' create the table points
FOR i = 0 TO (points-1)
	x = i / (points-1)
	IF x < x1 THEN
		TABLE(tablestart + i,start_y + x * basedist)
	ELSE
		IF x < x2 THEN
			alpha = (x - x1) / (x2 - x1)
			y = (x - (x2 - x1) * SIN(2 * PI * alpha) / 2 / PI) * a + c
			TABLE(tablestart + i,start_y + y + x * basedist)
		ELSE
			TABLE(tablestart + i,start_y + excitedist + x * basedist)
		ENDIF
	ENDIF
NEXT i
";

            #endregion

            #region [constructors]

            public OffsetSinSpeedCurveOutputGenerator(OffsetSinSpeedCurveSector sector, bool generatePoints)
                : base(sector, new OutputType[] { OutputType.Points, OutputType.Formulae, OutputType.FlexLink })
            {
                if (generatePoints)
                    this.Update();
            }

            #endregion

            #region [private methods]

            /// <summary>
            /// Outside x0..x1 only the base ramp moves, with the excitation either not yet added or
            /// fully added.
            /// </summary>
            private void Interpolate(double x, out double position, out double speed, out double acceleration,
                double x0, double x1, double start_y, double basedist, double excitedist, double a, double c)
            {
                if (x < x0)
                {
                    position = start_y + x * basedist;
                    speed = basedist;
                    acceleration = 0;
                }
                else if (x < x1)
                {
                    // Example: x0 = 0.2, x1 = 0.8, and excitedist 6 give a = 10 and c = -2; at x =
                    // 0.5, beta = PI, so the added position is 0.5 * 10 - 2 = 3, which is half the
                    // excitation, and the added speed peaks at 2a = 20.
                    var beta = 2 * Math.PI * (x - x0) / (x1 - x0);
                    position = start_y + x * basedist + (x - (x1 - x0) * Math.Sin(beta) / 2 / Math.PI) * a + c;
                    speed = basedist + (1 - Math.Cos(beta)) * a;
                    acceleration = 2 * Math.PI * a * Math.Sin(beta) / (x1 - x0);
                }
                else
                {
                    position = start_y + excitedist + x * basedist;
                    speed = basedist;
                    acceleration = 0;
                }
            }

            #endregion

            #region [OutputGeneratorBase overriden methods]

            protected override void Generate(OffsetSinSpeedCurveSector sector, ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints, ref Dictionary<OutputType, ICommandCodeOutput> outputs)
            {
                controlPoints = null;
                var tableLength = sector.TableLength;
                var offset = sector.Offset;
                // LeadIn and LeadOut are percentages measured from each end, so LeadIn 20 and
                // LeadOut 20 give the bump interval 0.2..0.8.
                var x0 = sector.LeadIn / 100.0;
                var x1 = (100.0 - sector.LeadOut) / 100.0;
                var baseDist = sector.BaseDistance;
                var excitedist = sector.ExcitationDistance;

                // These values make the bump term zero at x0 and exactly excitedist at x1, so the
                // position is continuous at both breakpoints.
                var a = excitedist / (x1 - x0);
                var c = -excitedist * x0 / (x1 - x0);

                outputs = new Dictionary<OutputType, ICommandCodeOutput>();
                outputs.Add(OutputType.Points, new PointsCodeOutput(sector));
                outputs.Add(OutputType.Formulae, new FormulaeCodeOutput(sector, BasicCodeHelper.FormatFormulae(formulaeTemplate, tableLength, offset, x0, x1, baseDist, excitedist, sector.TableStart)));
                outputs.Add(OutputType.FlexLink, new FlexLinkCodeOutput(sector, baseDist, excitedist, sector.LeadIn, sector.LeadOut, 50.0, 50.0));

                positions = new ProfilePoint[tableLength];

                for (uint i = 0; i < tableLength; ++i)
                {
                    var x = (double)i / (tableLength - 1);
                    double y, v, accel;
                    Interpolate(x, out y, out v, out accel,
                        x0, x1, offset, baseDist, excitedist, a, c);
                    positions[i] = new ProfilePoint(x, this, y, v, accel);
                }

                foreach (var controlPoint in sector.ControlPoints.OfType<BaseSinCurveControlPoint>())
                {
                    double y, v, accel;
                    Interpolate(controlPoint.RelativeX, out y, out v, out accel,
                        x0, x1, offset, baseDist, excitedist, a, c);
                    controlPoint.Set(y, v, accel);
                }
                controlPoints = sector.ControlPoints;

                MaxTablePointValue = ProfileHorizontalDimension.FindMaxValue(sector, sector.Move);
            }
            #endregion
        }

    #endregion
}
