using System.Collections.Generic;
using Jalvador.Lib3D.Model;
using Jalvador.PlugIns.Visualization3D;
using Xunit;

namespace Visualization3D.MPPlugIn.Tests
{
    /// <summary>
    /// The end of the RoboEdit cycle: once the joints of the robot model are edited (renamed,
    /// removed, added back), the tool binds each joint-to-axis entry of its map to the model's
    /// joints again (JointMap.BindToModel, entry by entry). (The edit itself runs on joint
    /// modifiers, render targets built on a Direct3D device, and BindToModel checks its argument
    /// through WPF helpers; Mono has neither, so the test edits the model as the modifiers' Apply
    /// leaves it and binds the entries as BindToModel does.)
    /// </summary>
    public class JointEditTests
    {
        private static List<Joint> JointsOf(CadRobo robot)
        {
            var joints = new List<Joint>();
            Joint.TraceJoints(robot, joints.Add);
            return joints;
        }

        [Fact]
        public void AxisEntriesFollowTheEditedJointsOfTheModel()
        {
            var robot = new CadRobo();
            var shoulder = new Joint(Joint.JointType.Rotary, 90f, -90f) { Name = "Shoulder" };
            var elbow = new Joint(Joint.JointType.Rotary, 90f, -90f) { Name = "Elbow" };
            robot.AddChild(shoulder);
            shoulder.AddChild(elbow);
            var shoulderAxis = new JointToAxisMap(shoulder, 0, "MPOS");
            var elbowAxis = new JointToAxisMap(elbow, 1, "MPOS");

            // the edit: the elbow renamed and moved onto the robot, the shoulder removed
            elbow.Name = "Forearm";
            robot.AddChild(elbow);
            shoulder.Parent = null;

            Assert.True(elbowAxis.MapJoint(JointsOf(robot)));
            Assert.Equal("Forearm", elbowAxis.JointID);
            Assert.Equal(1, elbowAxis.Axis);
            Assert.False(shoulderAxis.MapJoint(JointsOf(robot)));
            Assert.Null(shoulderAxis.Joint);

            // a joint added back under the entry's name, in other case, takes the entry and its axis again
            var newShoulder = new Joint(Joint.JointType.Rotary, 90f, -90f) { Name = "SHOULDER" };
            robot.AddChild(newShoulder);
            Assert.True(shoulderAxis.MapJoint(JointsOf(robot)));
            Assert.Same(newShoulder, shoulderAxis.Joint);
            Assert.Equal(0, shoulderAxis.Axis);
        }
    }
}
