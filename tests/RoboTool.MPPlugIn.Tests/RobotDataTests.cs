using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.RoboTool;
using Xunit;
using static Jalvador.CommunicationsLibrary.robo_data;

namespace RoboTool.MPPlugIn.Tests
{
    public class RobotDataTests
    {
        private static robot_def Group(int index, RobotType type, int table, params int[] axes)
        {
            return new robot_def { address = index, kinematic_number = type, table_address = table, axes = axes };
        }

        // a kinematic group with its I/O and tool offsets are written with 017's robot commands and
        // read back as the controller keeps them; switching the group off and deleting the tools clears them
        [Fact]
        public void KinematicGroupAndToolOffsetsAreSetAndReadBack()
        {
            using (var standIn = new ControllerStandIn())
            {
                var context = ControllerStandIn.Context();
                var queue = standIn.Queue;
                Assert.True(KINEMATIC_GROUP.ExecuteSet(queue, Group(2, RobotTypes.Palletizer, 3000, 4, 5, 6, 7, 8, 9), context), context.Error.ErrorString);
                var io = new robot_def_io(2, 10, 11, 12, 13, 14, 15, 16, 17, 20, 21, -1);
                Assert.True(KINEMATIC_GROUP_IO.ExecuteSet(queue, io, context), context.Error.ErrorString);

                Assert.True(KINEMATIC_GROUP.ExecuteGet(queue, 2, out robot_def group, context), context.Error.ErrorString);
                Assert.Equal(RobotTypes.Palletizer, group.kinematic_number);
                Assert.Equal(3000, group.table_address);
                Assert.Equal(new[] { 4, 5, 6, 7, 8, 9 }, group.axes);
                robot_def_io readIo = null;
                Assert.True(KINEMATIC_GROUP_IO.ExecuteGet(queue, 2, ref readIo, context), context.Error.ErrorString);
                Assert.Equal(KINEMATIC_GROUP_IO.GenerateSetCommand(io), KINEMATIC_GROUP_IO.GenerateSetCommand(readIo));

                Assert.True(TOOL_OFFSET.ExecuteSet(queue, new named_orientation_t { address = 1, name = "torch", X = 1.5, Z = 120, V = -30 }, context), context.Error.ErrorString);
                Assert.True(TOOL_OFFSET.ExecuteSet(queue, new named_orientation_t { address = 3, Y = -2.25 }, context), context.Error.ErrorString);
                named_orientation_t[] tools = null;
                Assert.True(TOOL_OFFSET.ExecuteGetAll(queue, ref tools, context), context.Error.ErrorString);
                Assert.Equal(new[] { 1, 3 }, tools.Select(t => t.address).ToArray());
                Assert.Equal("torch", tools[0].name);
                Assert.Equal(new[] { 1.5, 0, 120, 0, -30, 0 }, new[] { tools[0].X, tools[0].Y, tools[0].Z, tools[0].U, tools[0].V, tools[0].W });
                Assert.Equal(string.Empty, tools[1].name);
                Assert.Equal(-2.25, tools[1].Y);

                Assert.True(KINEMATIC_GROUP.ExecuteDelete(queue, 2, context), context.Error.ErrorString);
                Assert.True(KINEMATIC_GROUP.ExecuteGet(queue, 2, out group, context), context.Error.ErrorString);
                Assert.Equal(RobotType.None, group.kinematic_number);
                Assert.True(TOOL_OFFSET.ExecuteDeleteAll(queue, context), context.Error.ErrorString);
                Assert.True(TOOL_OFFSET.ExecuteGetAll(queue, ref tools, context), context.Error.ErrorString);
                Assert.Empty(tools);
            }
        }

        // releasing a jog arrow sends StopJoggingCommand's IF lines: the forward jog line, which the held arrow drove
        // to the level of its INVERT_IN, is switched off; the reverse jog, on no line, is passed over
        [Fact]
        public void ReleasingAJogSwitchesItsLineOff()
        {
            using (var standIn = new ControllerStandIn())
            {
                var context = ControllerStandIn.Context();
                var queue = standIn.Queue;
                // axis 0 jogs forward on line 5, inverted (JogInput.SetToController), and the arrow is held (JogOutput)
                var hold = new CommandData("FWD_JOG AXIS(0)=5:INVERT_IN(5,ON):OP(5,1)");
                Assert.True(queue.Execute(Channel_t.channel0, ref hold, context), context.Error.ErrorString);

                Assert.True(RoboDataProvider.StopJoggingCommand.Execute(queue, 0, context), context.Error.ErrorString);
                var read = new CommandData("?READ_OP(5)[0]");
                Assert.True(queue.Execute(Channel_t.channel0, ref read, context), context.Error.ErrorString);
                Assert.Equal("0\r\n", read.data);
            }
        }
    }
}
