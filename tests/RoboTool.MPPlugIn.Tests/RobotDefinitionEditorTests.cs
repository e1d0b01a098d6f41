using System.Linq;
using System.Runtime.Serialization;
using Jalvador.PlugIns.RoboTool;
using Xunit;
using static Jalvador.CommunicationsLibrary.robo_data;
using Localizable = Jalvador.PlugIns.RoboTool.Properties.Localizable;

namespace RoboTool.MPPlugIn.Tests
{
    public class RobotDefinitionEditorTests
    {
        private static Robot5Axis FiveAxisRobot(int index, params int[] axes)
        {
            var table = Enumerable.Range(0, 21).Select(i => i < 15 ? "100" : "4096").ToArray();
            var data = new robot_def { address = index, kinematic_number = RobotType.MECH_5_ROBOT, table_address = 1000, axes = axes };
            // the robots' context as the editor hands it on; its constructor builds the runtime robots,
            // whose static robot data holds the WPF robot pages Mono cannot load, and the definitions
            // use the context only as their owner
            var context = (RoboData)FormatterServices.GetUninitializedObject(typeof(RoboData));
            return new Robot5Axis(data, table, context);
        }

        // the older robot definitions editor edits a clone of the robot (RoboDefModifier takes
        // Target.Clone()) and checks it as RobotPropertyWindow does before OK: the clone holds the same
        // definition, its edits leave the robot as it was, and a zero arm length or a robot whose axes
        // repeat a controller axis (GetOrAddRobotAxis gives the same axis again) is refused
        [Fact]
        public void FiveAxisRobotIsClonedAndChecked()
        {
            var robot = FiveAxisRobot(0, 1, 2, 3, 4, 5, 6);
            Assert.True(robot.CheckValidity(), robot.Error);

            var clone = (Robot5Axis)robot.Clone();
            Assert.True(robot.Equals(clone));
            Assert.Equal("4096", ((Robot5Axis.MyAxis)clone.Axes[5]).EdgesPerMovementUnit);
            clone.L2z = "0";
            clone.Axes[5].MCAxis = 7;
            Assert.False(clone.CheckValidity());
            Assert.Equal(string.Format(Jalvador.SharedLibrary.Properties.Localizable.Str0MustBeGreaterThan1, "L2z", 0), clone.Error);
            Assert.Equal("100", robot.L2z);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, robot.AxisNumbers.ToArray());

            var repeated = FiveAxisRobot(1, 1, 1, 2, 3, 4, 5);
            Assert.Equal(5, repeated.Axes.Count);
            Assert.False(repeated.CheckValidity());
            Assert.Equal(Localizable.StrWrongAxisCount, repeated.Error);
        }

        private class PageVM : BaseVM
        {
            public PageVM(BaseVM parent) : base(parent) { }
        }

        // the editor's viewmodel tree (RobotVM keeps an unknown robot itself among its children): a
        // page's error keeps its parent in error when the parent's own fields are checked and found
        // valid, and a child that is no viewmodel is passed over when a page is looked up
        [Fact]
        public void ChildErrorStaysWithTheParentAndOtherChildrenAreSkipped()
        {
            var robot = new PageVM(null);
            var page = new PageVM(robot);
            robot.Children.Add(new object());
            robot.Children.Add(page);

            page.Error = "bad";
            Assert.True(robot.HasError);
            Assert.Equal(string.Empty, robot["Name"]);
            Assert.True(robot.HasError);
            Assert.Same(page, robot.GetChildInstance<PageVM>());
        }

        // the I/O page's line usage (IOLineUsage.UpdateState numbers each pass): a jog line that two
        // axes claim is flagged, and when one of them gives it up the next pass clears the flag
        [Fact]
        public void LineClaimedOnceInANewPassHasNoCollision()
        {
            var line = new IOLineUsage.LineData(null, "5");
            line.UpdateUsageData(1, 0, 3, 0, IOUsage.FwdJog);
            line.UpdateUsageData(1, 1, 4, 0, IOUsage.RevJog);
            Assert.True(line.Collision);

            line.UpdateUsageData(2, 0, 3, 0, IOUsage.FwdJog);
            Assert.False(line.Collision);
        }
    }
}
