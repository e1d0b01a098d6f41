using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.CamGenTool;
using Jalvador.ProfilesLib.Models;
using Xunit;

namespace CamGenTool.MPPlugIn.Tests
{
    public class InvalidPointTypeTests
    {
        private class Container : ICurveContainer
        {
            public event EventHandler CurvesChanged { add { } remove { } }
            public IEnumerable<Curve> Curves => Enumerable.Empty<Curve>();
        }

        [Fact]
        public void ProfileStartingWithALineIsReportedAndResolvedToAPlainPoint()
        {
            var curve = new PiecewiseCurve(new Container()) { Name = "cam1" };
            curve.UpdateCurve();
            var first = (BasePiecewiseProfileControlPoint)curve.ControlPoints.First();
            first.Type = ProfilePointType.LineStart;
            Assert.False(first.CanBeLineStart);

            var issue = new CI_InvalidPointType(first);

            Assert.Equal("The profile cam1 can not start with a line", issue.Description);
            Assert.True(issue.IsOmitted);

            issue.Resolve();

            Assert.Equal(ProfilePointType.Point, first.Type);
        }
    }
}
