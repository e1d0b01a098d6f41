using System;
using System.Collections.Generic;
using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Global targets (GTA) of the controller's robots: GTA(i) = x,y,z,u,v,w,"name" sets target i
    /// (GTAJ for joint positions); GTA(first,last).active = FALSE clears a range. Reads (this
    /// build's own texts): ?GTA(first,last) lists the active Cartesian targets of the range
    /// (?GTAJ the joint ones) as i,"name",x,y,z,u,v,w; ?GTA(first,last).active gives their active
    /// flags as comma-separated 32-bit words, first the lowest.
    /// </summary>
    public class GTA : Command
    {
        /// <summary>
        /// A global target: a named point with orientation, whether it is active and whether it
        /// holds joint positions rather than a Cartesian point.
        /// </summary>
        public class gta_t : robo_data.named_orientation_t
        {
            public bool active;
            public bool joint;
        }

        private static string Name(bool joint)
        {
            return joint ? "GTAJ" : "GTA";
        }

        public static bool ExecuteSet(CommandQueue commandQueue, gta_t data, ICommunicationsContext context)
        {
            string cmd = string.Format(CultureInfo.InvariantCulture, "{0}({1}) = {2},{3},{4},{5},{6},{7}", Name(data.joint), data.address,
                ToStringForController(data.X), ToStringForController(data.Y), ToStringForController(data.Z),
                ToStringForController(data.U), ToStringForController(data.V), ToStringForController(data.W));
            if (!string.IsNullOrEmpty(data.name))
            {
                cmd += ",\"" + data.name + "\"";
            }
            return Execute(commandQueue, cmd, context);
        }

        public static bool ExecuteDeleteMultiple(CommandQueue commandQueue, int firstIndex, int count, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "GTA({0},{1}).active = FALSE", firstIndex, firstIndex + count - 1), context);
        }

        /// <summary>
        /// Fills actives with the active flags of the targets 0 .. 32 * actives.Length - 1.
        /// </summary>
        public static bool ExecuteGetAllActiveState(CommandQueue commandQueue, bool isJoint, uint[] actives, ICommunicationsContext context)
        {
            string reply;
            string cmd = string.Format(CultureInfo.InvariantCulture, "?{0}(0,{1}).active", Name(isJoint), actives.Length * 32 - 1);
            if (!Execute(commandQueue, cmd, out reply, context))
            {
                return false;
            }
            string[] words = (reply ?? string.Empty).Trim().Split(CommandData.split_ch_comma);
            if (words.Length != actives.Length)
            {
                ReportError(context, cmd, Properties.Resources.StrInvalidResponse_ + reply);
                return false;
            }
            for (int i = 0; i < words.Length; ++i)
            {
                if (!uint.TryParse(words[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out actives[i]))
                {
                    ReportError(context, cmd, Properties.Resources.StrInvalidResponse_ + reply);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the active targets firstIndex .. firstIndex + count - 1 of the kind asked for to result.
        /// </summary>
        public static bool ExecuteGetMultiple(CommandQueue commandQueue, int firstIndex, int count, bool isJoint, List<gta_t> result, ICommunicationsContext context)
        {
            string reply;
            string cmd = string.Format(CultureInfo.InvariantCulture, "?{0}({1},{2})", Name(isJoint), firstIndex, firstIndex + count - 1);
            if (!Execute(commandQueue, cmd, out reply, context))
            {
                return false;
            }
            foreach (string line in (reply ?? string.Empty).Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries))
            {
                gta_t target;
                if (!RobotDataCommand.TryParseEntry<gta_t>(line, 6, null, out target))
                {
                    ReportError(context, cmd, Properties.Resources.StrInvalidResponse_ + line);
                    return false;
                }
                target.active = true;
                target.joint = isJoint;
                result.Add(target);
            }
            return true;
        }
    }
}
