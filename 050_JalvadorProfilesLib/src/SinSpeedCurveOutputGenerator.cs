/*
 * Builds the table for a linear base ramp plus one full-cycle sine speed bump over the whole 0..1
 * range. Generate fills all three outputs and samples the closed-form position, speed and
 * acceleration directly for each point.
 */
using Logging;
using System;
using System.Collections.Generic;
using Jalvador.ProfilesLib.CodeGeneration;
using Jalvador.ProfilesLib.Controllers;

namespace Jalvador.ProfilesLib
{
    #region [output generator class]

    internal class SinSpeedCurveOutputGenerator : OutputGeneratorBase<SinSpeedCurveSector>
        {
            /// <summary>
            /// Placeholders in order: {0} point count, {1} base distance, {2} excitation distance,
            /// {3} start offset, and {4} table start.
            /// </summary>
            private const string formulaeTemplate = @"tablestart={4}
points = {0}
base_dist = {1}
excite_dist = {2}
start_y = {3}
' create the table points
FOR i = 0 TO (points - 1)
 x = i / (points - 1)
 TABLE(tablestart+i,start_y + base_dist*x+excite_dist*(x-SIN(2*PI*x)/2/PI))
NEXT i
";

            #region [constructors]

            public SinSpeedCurveOutputGenerator(SinSpeedCurveSector sector, bool generatePoints)
                : base(sector, new OutputType[] { OutputType.Points, OutputType.Formulae, OutputType.FlexLink })
            {
                if (generatePoints)
                    this.Update();
            }

            #endregion

            #region [OutputGeneratorBase overriden methods]

            protected override void Generate(SinSpeedCurveSector sector, ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints, ref Dictionary<OutputType, ICommandCodeOutput> outputs)
            {
                // Nothing reassigns this, so this generator returns null control points.
                controlPoints = null;
                var tableLength = sector.TableLength;

                var baseDist = sector.BaseDistance;
                var excitationDist = sector.ExcitationDistance;
                var offset = sector.Offset;

                outputs = new Dictionary<OutputType, ICommandCodeOutput>();
                outputs.Add(OutputType.Points, new PointsCodeOutput(sector));
                outputs.Add(OutputType.Formulae, new FormulaeCodeOutput(sector, BasicCodeHelper.FormatFormulae(formulaeTemplate, tableLength, baseDist, excitationDist, offset, sector.TableStart)));
                outputs.Add(OutputType.FlexLink, new FlexLinkCodeOutput(sector, baseDist, excitationDist, 0, 0, 50.0, 50.0));

                positions = new ProfilePoint[tableLength];

                for (uint i = 0; i < tableLength; ++i)
                {
                    var x = (double)i / (tableLength - 1);
                    var arg2pix = 2 * Math.PI * x;
                    // The speed is baseDist at x = 0 and x = 1 and peaks at baseDist + 2 *
                    // excitationDist at x = 0.5; the final position is offset + baseDist +
                    // excitationDist.
                    positions[i] = new ProfilePoint(x, this,
                        offset + baseDist * x + excitationDist * (x - Math.Sin(arg2pix) / 2 / Math.PI),
                        baseDist + excitationDist * (1 - Math.Cos(arg2pix)),
                        excitationDist * 2 * Math.PI * Math.Sin(arg2pix));
                }

                MaxTablePointValue = ProfileHorizontalDimension.FindMaxValue(sector, sector.Move);
            }

            #endregion
        }

    #endregion
}
