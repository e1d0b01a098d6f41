using System;
using System.Collections.Generic;
using System.Linq;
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
    }
}
