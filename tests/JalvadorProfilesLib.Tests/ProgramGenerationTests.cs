using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Xunit;

namespace JalvadorProfilesLib.Tests
{
    public class ProgramGenerationTests
    {
        private class Container : ICurveContainer
        {
            public event EventHandler CurvesChanged { add { } remove { } }
            public IEnumerable<Curve> Curves => Enumerable.Empty<Curve>();
        }

        private static string[] Generate(Curve curve)
        {
            string code = SectorWriter.WriteSector(curve, true, null, new ProfileBasicCodeGenerator());
            return code.Split(new[] { "\r\n" }, StringSplitOptions.None).Select(l => l.Trim()).ToArray();
        }

        private static double Value(string[] lines, string variable)
        {
            string line = lines.Single(l => l.StartsWith(variable + " = "));
            return double.Parse(line.Substring(variable.Length + 3), System.Globalization.CultureInfo.InvariantCulture);
        }

        // CamGen's "generate program": a cam profile written as formulae, run as a CAM move; the
        // program computes the table from the profile's own values and moves the profile's axis
        [Fact]
        public void ProgramGeneratedFromACamProfileHoldsTheProfilesValues()
        {
            var curve = (OffsetSinCurve)CurveFactory.CreateSector("OffsetSinCurve", new Container());
            curve.UpdateCurve();
            curve.ExcitationDistance = 250;
            curve.Offset = 10;
            curve.LeadIn = 20;
            curve.LeadOut = 30;
            curve.TableStart = 2000;
            curve.TableLength = 51;
            curve.OutputType = OutputType.Formulae;
            curve.MoveType = MovementType.CAM;
            var cam = (Movement_CAM)curve.Move;
            cam.MoveAxis = 3;
            cam.LinkDistance = 720;
            cam.LinkSpeed = 90;

            var lines = Generate(curve);

            Assert.Contains("points = 51", lines);
            Assert.Contains("start_y = 10", lines);
            Assert.Equal(0.2, Value(lines, "x0"), 9);
            Assert.Equal(0.7, Value(lines, "x1"), 9);
            Assert.Contains("distance = 250", lines);
            Assert.Contains("tablestart = 2000", lines);
            Assert.Contains("FOR i = 0 TO 51 - 1", lines);
            Assert.Contains(lines, l => l.StartsWith("TABLE(tablestart + i, y)"));
            Assert.Contains("SPEED AXIS(3) = 90", lines);
            Assert.Contains("CAM(tablestart, tablestart + points - 1, 1, 720) AXIS(3)", lines);
            Assert.Equal("'Stop CamGen Sector" + curve.Index, lines.Last(l => l.Length > 0));
        }

        // a piecewise profile as a cam link run by CAMBOX: its control points go into the table
        // records, the interpolation loop follows, and CAMBOX names the link axis and options
        [Fact]
        public void CamLinkProfileRunByCamboxWritesItsRecordsAndLinkOptions()
        {
            var curve = (PiecewiseCurve)CurveFactory.CreateSector("PiecewiseCurve", new Container());
            curve.UpdateCurve();
            curve.OutputType = OutputType.CamLink;
            curve.MoveType = MovementType.CAMBOX;
            var cambox = (Movement_CAMBOX)curve.Move;
            cambox.MoveAxis = 2;
            cambox.LinkAxis = 5;
            cambox.LinkDistance = 400;
            cambox.LinkOptions = LinkOptionsValues.start_on_mark | LinkOptionsValues.repeat;

            var lines = Generate(curve);

            Assert.Contains(lines, l => l.StartsWith("TABLE(t, 1, 0,"));
            Assert.Contains(lines, l => l.StartsWith("TABLE(t, 3, "));
            Assert.Contains("TABLE(tablestart + i, y)", lines);
            Assert.Contains("'start on MARK, no start on position 0, repeat", lines);
            Assert.Contains("link_options = 1 + 0 + 4", lines);
            Assert.Contains("CAMBOX(tablestart, tablestart + points - 1, 1, 400, 5, link_options, 0) AXIS(2)", lines);
        }

        // every output and move writer fills its embedded template: each combination that the
        // writer factories offer is written (a writer whose template is missing fails in its type
        // initializer, and the factories then offer nothing for the curve), and no malformed
        // template is left in the program as an error element
        [Fact]
        public void EveryOfferedWriterFillsItsTemplate()
        {
            int written = 0;
            foreach (string type in Enum.GetNames(typeof(CurveType)))
            {
                var curve = CurveFactory.CreateSector(type, new Container());
                curve.UpdateCurve();
                foreach (OutputType output in CurveOutputWriterFactory.EnumCodeWritersFor(curve))
                {
                    foreach (MovementType move in MoveCommandWriterFactory.EnumCodeWritersFor(curve))
                    {
                        curve.OutputType = output;
                        curve.MoveType = move;
                        var root = SectorWriter.WriteSectorElement(curve, true, null);
                        Assert.Empty(root.Descendants("error"));
                        written++;
                    }
                }
            }
            Assert.Equal(66, written);
        }
    }
}
