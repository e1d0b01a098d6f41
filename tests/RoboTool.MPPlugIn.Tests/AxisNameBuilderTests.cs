using Jalvador.PlugIns.RoboTool;
using Xunit;

namespace RoboTool.MPPlugIn.Tests
{
    public class AxisNameBuilderTests
    {
        // a new robot's axes get default names; when axes are reassigned, names that are still the
        // default ones are recognised (and cleared), user names are kept
        [Fact]
        public void DefaultAxisNamesAreGeneratedAndRecognised()
        {
            string name = new AxisNameBuilder(2).GenerateDefaultRobotAxisName(0);

            Assert.Equal("R2, J1", name);
            Assert.True(AxisNameBuilder.IsDefaultRobotAxisName(name));
            Assert.True(AxisNameBuilder.DetectDefaultRobotAxisName("Axis r3 j4", out int robot, out int axis));
            Assert.Equal(3, robot);
            Assert.Equal(4, axis);
            Assert.False(AxisNameBuilder.IsDefaultRobotAxisName("Shoulder"));
        }
    }
}
