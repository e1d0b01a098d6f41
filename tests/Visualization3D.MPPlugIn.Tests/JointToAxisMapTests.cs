using System.Xml.Linq;
using Jalvador.Lib3D.Model;
using Jalvador.PlugIns.Visualization3D;
using Xunit;

namespace Visualization3D.MPPlugIn.Tests
{
    public class JointToAxisMapTests
    {
        [Fact]
        public void JointToAxisAssignmentSavedInTheLayoutReadsBack()
        {
            var saved = new JointToAxisMap();
            saved.FromXml(new XElement(JointToAxisMap._keyJointToAxisMap,
                new XAttribute("Axis", 3), new XAttribute("ParamName", "MPOS"),
                new XAttribute("Offset", 1.5), new XAttribute("Scale", 0.25), new XAttribute("JointID", "Elbow")));

            var read = new JointToAxisMap();
            read.FromXml(XElement.Parse(saved.ToXml().ToString()));

            Assert.Equal("Elbow", read.JointID);
            Assert.Equal(3, read.Axis);
            Assert.Equal("MPOS", read.ParamName);
            Assert.Equal(1.5, read.Offset);
            Assert.Equal(0.25, read.Scale);
            // the text the view shows for the mapped value
            Assert.Equal("MPOS AXIS(3)", read.ParamAndAxis);
        }

        [Fact]
        public void MissingAttributesGiveAxisZeroDemandPositionAndUnitScale()
        {
            var read = new JointToAxisMap();
            read.FromXml(new XElement(JointToAxisMap._keyJointToAxisMap));

            Assert.Equal(0, read.Axis);
            Assert.Equal(JointToAxisMap.DefaultParamName, read.ParamName);
            Assert.Equal(0.0, read.Offset);
            Assert.Equal(1.0, read.Scale);
            Assert.Equal(string.Empty, read.JointID);
        }

        [Fact]
        public void AnEntryNoLongerFollowsAJointItWasUnboundFrom()
        {
            var robot = new CadRobo();
            var elbow = new Joint(Joint.JointType.Rotary, 90f, -90f) { Name = "Elbow" };
            robot.AddChild(elbow);
            var map = new JointToAxisMap(elbow, 1, "MPOS");
            elbow.MoveTo(10f);
            Assert.Equal(10f.ToString(), map.MovementStr);

            elbow.Parent = null;
            Assert.False(map.MapJoint(new Joint[0]));
            elbow.MoveTo(45f);

            Assert.Equal(10f.ToString(), map.MovementStr);
        }
    }
}
