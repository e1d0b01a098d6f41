/*
 * Computes a sinusoidal-acceleration move over a relative axis from 0 to 1. The curve stays at the
 * start level before the lead-in fraction, rises by the excitation distance up to 1 minus the
 * lead-out fraction, then stays at the end level. Generate derives the shared coefficients a and c
 * once, then samples both the table points and the sector's sin-curve control points through
 * Interpolate. It also builds the Points, Formulae and FlexLink outputs; the formula script
 * repeats the same piecewise curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.CodeGeneration;

namespace Jalvador.ProfilesLib
{
    class OffsetSinCurveOutputGenerator : OutputGeneratorBase<OffsetSinCurveSector>
    {
        public OffsetSinCurveOutputGenerator(OffsetSinCurveSector sector, bool generatePoints)
            : base(sector, new OutputType[] { OutputType.Points, OutputType.Formulae, OutputType.FlexLink })
        {
            // Update is called at construction only when generatePoints is true.
            if (generatePoints)
            {
                Update();
            }
        }

        #region Calculation

        /// <summary>
        /// Returns position, speed and acceleration at relative x, where speed and acceleration are
        /// derivatives with respect to x. With a = distance/(x1-x0) and c = -distance*x0/(x1-x0),
        /// the middle branch gives start_y at x0 and start_y+distance at x1, so all three branches
        /// join. Example: x0 0.2, x1 0.8 and distance 60 give a 100 and c -20. At x 0.5, alpha is
        /// π, position start_y+30, speed 2a = 200 and acceleration 0.
        /// </summary>
        private void Interpolate(double x, out double position, out double speed,
            out double acceleration, double x0, double x1, double start_y, double a, double c, double distance)
        {
            if (x < x0)
            {
                position = start_y;
                speed = 0;
                acceleration = 0;
            }
            else if (x < x1)
            {
                // One full sine period spans the rise, so speed is zero at both ends and peaks at
                // the midpoint.
                double alpha = (Math.PI + Math.PI) * (x - x0) / (x1 - x0);
                position = start_y + (x - (x1 - x0) * Math.Sin(alpha) / 2 / Math.PI) * a + c;
                speed = (1 - Math.Cos(alpha)) * a;
                acceleration = 2 * Math.PI * a * Math.Sin(alpha) / (x1 - x0);
            }
            else
            {
                position = start_y + distance;
                speed = 0;
                acceleration = 0;
            }
        }

        #endregion
        #region Formulae output

        /// <summary>
        /// Placeholders {0} to {5} take point count, start level, lead-in bound, lead-out bound,
        /// distance and table start; the script's x1 and x2 are this class's x0 and x1.
        /// </summary>
        private const string formulaeTemplate =
            "tablestart={5}\r\n" +
            "points = {0}\r\n" +
            "start_y = {1}\r\n" +
            "x1 = {2}\r\n" +
            "x2 = {3}\r\n" +
            "distance = {4}\r\n" +
            "a = distance / (x2 - x1)\r\n" +
            "c = -distance * x1 / (x2 - x1)\r\n" +
            "' create the table points\r\n" +
            "FOR i = 0 TO points - 1\r\n" +
            "\tx = i / (points - 1)\r\n" +
            "\tIF x < x1 THEN\r\n" +
            "\t\tTABLE(tablestart + i,start_y)\r\n" +
            "\tELSE\r\n" +
            "\t\tIF x < x2 THEN\r\n" +
            "\t\t\talpha = (x - x1) / (x2 - x1)\r\n" +
            "\t\t\ty = (x - (x2 - x1) * SIN(2 * PI * alpha) / 2 / PI) * a + c\r\n" +
            "\t\t\tTABLE(tablestart + i,y + start_y)\r\n" +
            "\t\tELSE\r\n" +
            "\t\t\tTABLE(tablestart + i,start_y + distance)\r\n" +
            "\t\tENDIF\r\n" +
            "\tENDIF\r\n" +
            "NEXT i\r\n";
        #endregion

        protected override void Generate(OffsetSinCurveSector sector, 
            ref ProfilePoint[] positions, 
            ref IEnumerable<ProfileControlPoint> controlPoints, 
            ref Dictionary<OutputType, ICommandCodeOutput> outputs)
        {
            controlPoints = null;

            uint numPoints = sector.TableLength;
            double startPosition = sector.Offset;
            // LeadIn and LeadOut are percentages: values of 20 and 20 give x0 0.2 and x1 0.8.
            double x0 = sector.LeadIn / 100;
            double x1 = (1 - sector.LeadOut / 100);

            double excitationDistance = sector.ExcitationDistance;

            double a = excitationDistance / (x1 - x0);
            double c = -excitationDistance * x0 / (x1 - x0);

            // collect required outputs and update them
            outputs = new Dictionary<OutputType, ICommandCodeOutput>();
            outputs.Add(OutputType.Points, new PointsCodeOutput(sector));
            outputs.Add(OutputType.Formulae, new FormulaeCodeOutput(sector,
                BasicCodeHelper.FormatFormulae(formulaeTemplate, numPoints, startPosition, x0, x1, excitationDistance, sector.TableStart)));
            outputs.Add(OutputType.FlexLink, new FlexLinkCodeOutput(sector, 0, excitationDistance, sector.LeadIn, sector.LeadOut, 50, 50));

            positions = new ProfilePoint[numPoints];

            // Profile Points
            for (uint i = 0; i < numPoints; i++)
            {
                // Samples are spread evenly, with the first at 0 and the last at 1. With a single
                // point the ratio is 0/0, NaN fails both comparisons in Interpolate, and the point
                // gets the end level.
                double relativeX = (double)i / ((double)numPoints - 1);

                double tmpPos, tmpSpeed, tmpAcc;
                Interpolate(relativeX, out tmpPos, out tmpSpeed, out tmpAcc, x0, x1, startPosition, a, c, excitationDistance);

                positions[i] = new ProfilePoint(relativeX, this, tmpPos, tmpSpeed, tmpAcc);
            }

            // Control points
            foreach (var controlPoint in sector.ControlPoints.OfType<BaseSinCurveControlPoint>())
            {
                double pos, speed, acc;
                Interpolate(controlPoint.RelativeX, out pos, out speed, out acc, x0, x1, startPosition, a, c, excitationDistance);
                controlPoint.Set(pos, speed, acc);
            }

            controlPoints = sector.ControlPoints;

            MaxTablePointValue = ProfileHorizontalDimension.FindMaxValue(sector, sector.Move);
        }
    }
}
