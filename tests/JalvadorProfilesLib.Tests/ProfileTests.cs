using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorProfilesLib.Tests
{
    public class ProfileTests
    {
        private class Container : ICurveContainer
        {
            public event EventHandler CurvesChanged { add { } remove { } }
            public IEnumerable<Curve> Curves => Enumerable.Empty<Curve>();
        }

        [Fact]
        public void PiecewiseCurveFifthDegreeSegmentRunsSymmetricallyFromRestToRest()
        {
            var curve = new PiecewiseCurve(new Container());
            curve.UpdateCurve();

            var mid = curve.Interpolator.Interpolate(0.5);
            Assert.Equal(50.0, mid.Position, 6);
            Assert.Equal(0.0, curve.Interpolator.Interpolate(0.0).Speed, 6);
            Assert.Equal(0.0, curve.Interpolator.Interpolate(1.0).Speed, 6);
            Assert.True(mid.Speed > 0);
        }

        [Fact]
        public void InsertedControlPointBecomesAnUndoStepOnlyWhenTheEditIsCommitted()
        {
            // (undoing itself is not run here: UndoManager's error path reports through the WPF
            // main window, which Mono cannot load)
            var curve = new PiecewiseCurve(new Container());
            curve.UpdateCurve();
            var edit = (IEditableObjectWithUndo)curve;

            // the editor brackets every edit; a cancelled edit records nothing
            edit.BeginEdit();
            curve.Interpolator.InsertControlPoint(0.25, 10.0, ProfilePointType.Point);
            edit.CancelEdit();
            Assert.Equal(3, curve.ControlPoints.Count);
            Assert.False(edit.CanUndo);

            edit.BeginEdit();
            curve.Interpolator.InsertControlPoint(0.5, 20.0, ProfilePointType.Point);
            edit.EndEdit();
            Assert.Equal(4, curve.ControlPoints.Count);
            Assert.True(edit.CanUndo);
            Assert.False(edit.CanRedo);
        }

        // a listener that sets another property of the curve while it is told of a change
        [Fact]
        public void PropertySetByAListenerDuringANotificationIsRaisedToo()
        {
            var curve = new PiecewiseCurve(new Container());
            curve.UpdateCurve();
            var raised = new List<string>();
            curve.PropertyChanged += (s, e) =>
            {
                raised.Add(e.PropertyName);
                if (e.PropertyName == "Name")
                    curve.TableStart = 500;
            };

            curve.Name = "cam2";

            Assert.Equal(500u, curve.TableStart);
            Assert.Contains("TableStart", raised);
        }

        [Fact]
        public void SectorWriterWritesControlPointsAndSampledTable()
        {
            var curve = new PiecewiseCurve(new Container()) { Name = "cam1" };
            curve.UpdateCurve();

            var root = SectorWriter.WriteSectorElement(curve, true, null);

            Assert.Equal("code", root.Name.LocalName);
            var props = root.Elements("property").ToList();
            Assert.Equal("PiecewiseCurve", props.First(p => (string)p.Attribute("name") == "ProfileClass").Attribute("value").Value);
            Assert.Equal("cam1", props.First(p => (string)p.Attribute("name") == "ProfileName").Attribute("value").Value);
            Assert.Equal(2, props.Count(p => (string)p.Attribute("name") == "Segment"));

            // the points output writes the sampled positions as one controller table, 0 .. 100
            var entries = root.Descendants("table").Single().Elements("entry")
                .Select(e => double.Parse((string)e.Attribute("value"), System.Globalization.CultureInfo.InvariantCulture)).ToList();
            Assert.Equal((int)curve.TableLength, entries.Count);
            Assert.Equal(0.0, entries.First(), 6);
            Assert.Equal(100.0, entries.Last(), 6);
        }

        [Fact]
        public void BasicCodeOfASectorReadsBackIntoTheSameProfile()
        {
            var curve = new PiecewiseCurve(new Container()) { Name = "cam1" };
            curve.UpdateCurve();

            var generator = new ProfileBasicCodeGenerator();
            var code = SectorWriter.WriteSector(curve, true, null, generator);
            var lines = code.Split(new[] { "\r\n" }, StringSplitOptions.None);

            Assert.Equal("'Start CamGen Sector" + curve.Index, lines.First());
            Assert.Contains("'#ProfileClass=PiecewiseCurve", lines);
            Assert.Contains(lines, l => l.StartsWith("TABLE(tablestart, 0"));
            Assert.Contains("'Stop CamGen Sector" + curve.Index, lines);

            var read = Assert.IsType<PiecewiseCurve>(SectorReader.ReadSector(code, generator, new Container()));
            Assert.Equal("cam1", read.Name);
            Assert.Equal(curve.ControlPoints.Count, read.ControlPoints.Count);
        }

        // a profile saved where the decimal separator is a comma
        [Fact]
        public void AccelerationProfileSavedUnderADecimalCommaReadsBackItsIntervals()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var curve = (AccelerationCurve)CurveFactory.CreateSector("AccelerationCurve", new Container());
                curve.UpdateCurve();
                ((IntervalControlPoint)curve.ControlPoints.Last()).Delta = 0.5;

                var generator = new ProfileBasicCodeGenerator();
                var read = (AccelerationCurve)SectorReader.ReadSector(SectorWriter.WriteSector(curve, true, null, generator), generator, new Container());

                Assert.Equal(0.5, ((IntervalControlPoint)read.ControlPoints.Last()).Delta, 6);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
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

        // copying a sine profile onto one with a long lead-out and the two axes the other way round
        [Fact]
        public void CopiedSineProfileTakesLeadInAndSwappedAxes()
        {
            var source = (OffsetSinCurve)CurveFactory.CreateSector("OffsetSinCurve", new Container());
            source.LeadOut = 20;
            source.LeadIn = 50;
            source.LinkAxis = 3;
            source.MoveAxis = 2;
            source.LinkAxis = 1;
            var dest = (OffsetSinCurve)CurveFactory.CreateSector("OffsetSinCurve", new Container());
            dest.LeadIn = 10;
            dest.LeadOut = 80;
            dest.LinkAxis = 2;

            source.CopyTo(dest);

            Assert.Equal(50.0, dest.LeadIn);
            Assert.Equal(20.0, dest.LeadOut);
            Assert.Equal(2, dest.MoveAxis);
            Assert.Equal(1, dest.LinkAxis);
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

        // a CAMBOX move set to start on the MARKB registration event
        [Fact]
        public void CamboxStartingOnMarkBPutsThatBitIntoItsLinkOptions()
        {
            var curve = (PiecewiseCurve)CurveFactory.CreateSector("PiecewiseCurve", new Container());
            curve.UpdateCurve();
            curve.MoveType = MovementType.CAMBOX;
            ((Movement_CAMBOX)curve.Move).LinkOptions = LinkOptionsValues.start_on_markb;

            Assert.Contains("link_options = 256 + 0 + 0", Generate(curve));
        }

        // copying a CAMBOX profile onto one whose move and link axes are the other way round
        [Fact]
        public void CopiedCamboxMoveTakesSwappedAxes()
        {
            var source = (PiecewiseCurve)CurveFactory.CreateSector("PiecewiseCurve", new Container());
            source.MoveType = MovementType.CAMBOX;
            var from = (Movement_CAMBOX)source.Move;
            from.MoveAxis = 2;
            from.LinkAxis = 1;
            var dest = (PiecewiseCurve)CurveFactory.CreateSector("PiecewiseCurve", new Container());
            dest.MoveType = MovementType.CAMBOX;
            var to = (Movement_CAMBOX)dest.Move;
            to.LinkAxis = 2;

            source.CopyTo(dest);

            Assert.Equal(2, to.MoveAxis);
            Assert.Equal(1, to.LinkAxis);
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
