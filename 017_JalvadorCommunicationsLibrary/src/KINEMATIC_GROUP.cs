using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// The kinematic groups (robots) of the controller. KINEMATIC_GROUP(i,table,type,a0,a1,...)
    /// defines group i: the kinematic type, the TABLE address of its parameters (may be left
    /// empty) and its axes; KINEMATIC_GROUP(i,-1) switches it off. KINEMATIC_GROUP(i) reads it
    /// back (this build's own text): a line i,table,type[,a0,a1,...] (type 0: not defined, table
    /// -1), then a line tool,objectframe,robotframe,collisionmask with what is active for it.
    /// </summary>
    public class KINEMATIC_GROUP : Command
    {
        public static string GenerateSetCommand(int index, robo_data.RobotType type, int tableAddress, IEnumerable<int> axes)
        {
            return string.Format(CultureInfo.InvariantCulture, "KINEMATIC_GROUP({0},{1},{2}{3})", index, tableAddress, (int)type,
                string.Concat(axes.Select(a => "," + a.ToString(CultureInfo.InvariantCulture))));
        }

        public static bool ExecuteSet(CommandQueue commandQueue, robo_data.robot_def data, ICommunicationsContext context)
        {
            return Execute(commandQueue, GenerateSetCommand(data.address, data.kinematic_number, data.table_address, data.axes ?? new int[0]), context);
        }

        public static bool ExecuteDelete(CommandQueue commandQueue, int index, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "KINEMATIC_GROUP({0},-1)", index), context);
        }

        public static bool ExecuteGet<T>(CommandQueue commandQueue, int index, out T data, ICommunicationsContext context)
            where T : robo_data.robot_def, new()
        {
            data = null;
            string reply;
            string cmd = string.Format(CultureInfo.InvariantCulture, "KINEMATIC_GROUP({0})", index);
            if (!Execute(commandQueue, cmd, out reply, context))
            {
                return false;
            }
            string[] lines = (reply ?? string.Empty).Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries);
            int[] group, active;
            if (lines.Length != 2 || !TryParseInts(lines[0], out group) || group.Length < 3 || !TryParseInts(lines[1], out active) || active.Length != 4)
            {
                ReportError(context, cmd, Properties.Resources.StrInvalidResponse_ + reply);
                return false;
            }
            data = new T
            {
                address = group[0],
                table_address = group[1],
                kinematic_number = (robo_data.RobotType)group[2],
                axes = group.Skip(3).ToArray(),
                active_tool_offset = new robo_data.named_orientation_t { address = active[0] },
                active_object_frame = new robo_data.named_orientation_t { address = active[1] },
                active_robot_frame = new robo_data.named_orientation_t { address = active[2] },
                active_collision_object_mask = active[3],
            };
            return true;
        }

        internal static bool TryParseInts(string line, out int[] values)
        {
            string[] items = line.Split(CommandData.split_ch_comma);
            values = new int[items.Length];
            for (int i = 0; i < items.Length; ++i)
            {
                if (!int.TryParse(items[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
