using System.Collections.Generic;
using Jalvador.Lib3D.Model;
using Jalvador.PlugIns.Visualization3D;
using Xunit;

namespace Visualization3D.MPPlugIn.Tests
{
    /// <summary>
    /// After the RoboEdit cycle edits the robot model's joints (renamed, removed, added back), each
    /// joint-to-axis entry binds to the model's joints again (JointToAxisMap.MapJoint, which
    /// JointMap.BindToModel runs per entry; BindToModel itself checks its argument through WPF helpers
    /// and the edit runs on Direct3D render targets, which Mono lacks).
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
        public void AnEntryKeepsItsRenamedJointDropsARemovedOneAndFindsItByNameAgain()
        {
            var robot = new CadRobo();
            var shoulder = new Joint(Joint.JointType.Rotary, 90f, -90f) { Name = "Shoulder" };
            var elbow = new Joint(Joint.JointType.Rotary, 90f, -90f) { Name = "Elbow" };
            robot.AddChild(shoulder);
            shoulder.AddChild(elbow);
            var shoulderAxis = new JointToAxisMap(shoulder, 0, "MPOS");
            var elbowAxis = new JointToAxisMap(elbow, 1, "MPOS");

            elbow.Name = "Forearm";
            robot.AddChild(elbow);
            shoulder.Parent = null;

            Assert.True(elbowAxis.MapJoint(JointsOf(robot)));
            Assert.Equal("Forearm", elbowAxis.JointID);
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
