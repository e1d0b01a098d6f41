using System;
using System.Linq;
using System.Threading;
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

        // a robot defined on the controller is read as RoboDataProvider reads the robot definitions (017's
        // KINEMATIC_GROUP into its RobotDefExt, for every robot index) with its type, table, axes and active
        // tool; the controller announces the definition on channel 9 in the form Channel9Parser reads. (The
        // robot model, the service and its parser hold WPF types - the jog control's model, the robot pages'
        // factories - so they do not load under Mono.)
        [Fact]
        public void RobotDefinitionIsReadAndAnnouncedOnChannel9()
        {
            using (var standIn = new ControllerStandIn())
            {
                var context = ControllerStandIn.Context();
                var queue = standIn.Queue;
                Assert.True(standIn.Port.SetChannelMode(ChannelMode_t.on, false, false, context), context.Error.ErrorString);
                Assert.True(KINEMATIC_GROUP.ExecuteSet(queue, Group(1, RobotTypes.Scara4, 1000, 0, 1, 2, 3, 4, 5), context), context.Error.ErrorString);
                Assert.Equal(Channel9Parser.RobotMsgHeader + "KG:DATA,1,1000,2,0,1,2,3,4,5\n\x14", ReadChannel9Message(standIn, context));
                Assert.True(TOOL_OFFSET.ExecuteSet(queue, new named_orientation_t { address = 1, name = "gripper", Z = 50 }, context), context.Error.ErrorString);
                Assert.True(TOOL_OFFSET.ExecuteSetActive(queue, 1, 3, context), context.Error.ErrorString);

                var robots = new RoboDataProvider.RobotDefExt[8];
                for (int i = 0; i < robots.Length; i++)
                    Assert.True(KINEMATIC_GROUP.ExecuteGet(queue, i, out robots[i], context), context.Error.ErrorString);

                Assert.Equal(new[] { 1 }, robots.Where(r => r.IsDefined).Select(r => r.address).ToArray());
                var robot = robots[1];
                Assert.Equal(RobotTypes.Scara4, robot.kinematic_number);
                Assert.Equal(1000, robot.table_address);
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, robot.axes);
                Assert.Equal(1, robot.active_tool_offset.address);
                Assert.Equal(0, robot.active_robot_frame.address);
            }
        }

        // one message of the controller's status channel (it ends in LF 0x14)
        private static string ReadChannel9Message(ControllerStandIn standIn, ICommunicationsContext context)
        {
            string text = string.Empty;
            for (int i = 0; i < 100 && !text.Contains("\n\x14"); i++)
            {
                Assert.True(standIn.Port.Read(Channel_t.channel9, out string part, context), context.Error.ErrorString);
                text += part;
                if (part.Length == 0)
                    Thread.Sleep(50);
            }
            return text;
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
    }
}
