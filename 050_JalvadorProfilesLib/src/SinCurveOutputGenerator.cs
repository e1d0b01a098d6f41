/*
 * Builds the table for a single full-cycle sine speed move over the excitation distance, with
 * position offset + d * (x - sin(2*PI*x)/(2*PI)). Generate fills all three outputs and samples the
 * closed-form position, speed and acceleration directly, without a helper or solver.
 */
using Logging;
using System;
using System.Collections.Generic;
using Jalvador.ProfilesLib.CodeGeneration;
using Jalvador.ProfilesLib.Controllers;

namespace Jalvador.ProfilesLib
{
    #region [output generator class]

    internal class SinCurveOutputGenerator : OutputGeneratorBase<SinCurveSector>
        {
            #region [fields]

            /// <summary>
            /// The placeholder order differs from the other generators: {0} is the distance, {1}
            /// the point count, {2} the offset, and {3} the table start.
            /// </summary>
            private const string formulaeTemplate = @"tablestart={3}
distance = {0}
points = {1}
start_y = {2}
' create the table points
FOR i = 0 TO (points - 1)
 x = i / (points - 1)
 TABLE(tablestart + i,start_y + distance * (x - SIN(2 * PI * x) / 2 / PI))
NEXT i
";

            #endregion

            #region [constructors]

            public SinCurveOutputGenerator(SinCurveSector sector, bool generatePoints)
                : base(sector, new OutputType[] { OutputType.Points, OutputType.Formulae, OutputType.FlexLink })
            {
                if (generatePoints)
                    this.Update();
            }

            #endregion

            #region [OutputGeneratorBase overriden methods]

            protected override void Generate(SinCurveSector sector, ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints, ref Dictionary<OutputType, ICommandCodeOutput> outputs)
            {
                // Nothing reassigns this, so this generator always returns null control points.
                controlPoints = null;
                var excitationDistance = sector.ExcitationDistance;
                var tableLength = sector.TableLength;
                var offset = sector.Offset;

                outputs = new Dictionary<OutputType, ICommandCodeOutput>();
                outputs.Add(OutputType.Points, new PointsCodeOutput(sector));
                outputs.Add(OutputType.Formulae, new FormulaeCodeOutput(sector, BasicCodeHelper.FormatFormulae(formulaeTemplate, excitationDistance, tableLength, offset, sector.TableStart)));
                outputs.Add(OutputType.FlexLink, new FlexLinkCodeOutput(sector, 0, excitationDistance, 0, 0, 50.0, 50.0));

                positions = new ProfilePoint[tableLength];

                for (uint i = 0; i < tableLength; ++i)
                {
                    // Example: at x = 0.5 the position is offset + d/2 and the speed peaks at 2d;
                    // at x = 0.25 the position is offset + d * (0.25 - 1/(2*PI)), about offset +
                    // 0.0908 * d.
                    var x = (double)i / (tableLength - 1);
                    var arg2pix = 2 * Math.PI * x;
                    // Speed and acceleration are derivatives with respect to x; acceleration includes
                    // the 2*PI factor of the true derivative.
                    positions[i] = new ProfilePoint(x, this,
                        offset + excitationDistance * (x - Math.Sin(arg2pix) / (2 * Math.PI)),
                        excitationDistance * (1 - Math.Cos(arg2pix)),
                        excitationDistance * 2 * Math.PI * Math.Sin(arg2pix));
                }

                MaxTablePointValue = ProfileHorizontalDimension.FindMaxValue(sector, sector.Move);
            }

            #endregion
        }

    #endregion
}
