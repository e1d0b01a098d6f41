using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// What the robot data commands (TOOL_OFFSET, TOOL_COLLISION, OBJECT_FRAME, ROBOT_FRAME,
    /// COLLISION_OBJECT) share. An entry is set as NAME(i,"name",x,y,z,u,v,w[,dx,dy,dz]) (the
    /// name may be left out), deleted as NAME(i,-1), all entries as NAME(-2); NAME(i) AXIS(a)
    /// makes entry i the active one of the robot that owns axis a. ?NAME(ALL) lists the entries
    /// that are set, one a line, as i,"name",x,y,z,u,v,w[,dx,dy,dz].
    /// (this build's own command texts for the reads, the single delete and the activation)
    /// </summary>
    public abstract class RobotDataCommand : Command
    {
        /// <summary>
        /// A listed entry: index, quoted name (may be empty), then the numbers.
        /// </summary>
        private static readonly Regex s_regexEntry = new Regex(@"^\s*(?<i>\d+)\s*,\s*""(?<n>[^""]*)""(?<v>(?:\s*,\s*[^,]+)*)\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Numbers as the robot commands print them: always with a decimal point.
        /// </summary>
        public static string FormatNumber(double value)
        {
            return value.ToString("0.0###############", CultureInfo.InvariantCulture);
        }

        protected static string FormatSet(string command, robo_data.named_orientation_t data, params double[] more)
        {
            var sb = new StringBuilder(command);
            sb.Append('(').Append(data.address);
            if (!string.IsNullOrEmpty(data.name))
            {
                sb.Append(",\"").Append(data.name).Append('"');
            }
            foreach (double value in new[] { data.X, data.Y, data.Z, data.U, data.V, data.W })
            {
                sb.Append(',').Append(ToStringForController(value));
            }
            foreach (double value in more)
            {
                sb.Append(',').Append(ToStringForController(value));
            }
            return sb.Append(')').ToString();
        }

        protected static bool ExecuteSet(CommandQueue commandQueue, string command, robo_data.named_orientation_t data, ICommunicationsContext context, params double[] more)
        {
            return Execute(commandQueue, FormatSet(command, data, more), context);
        }

        protected static bool ExecuteDeleteAll(CommandQueue commandQueue, string command, ICommunicationsContext context)
        {
            return Execute(commandQueue, command + "(-2)", context);
        }

        protected static bool ExecuteDelete(CommandQueue commandQueue, string command, int index, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "{0}({1},-1)", command, index), context);
        }

        protected static bool ExecuteSetActive(CommandQueue commandQueue, string command, int index, int axis, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "{0}({1}) AXIS({2})", command, index, axis), context);
        }

        /// <summary>
        /// Reads every entry that is set; data gets one element per entry, with its address.
        /// A line that is not an entry with numberCount numbers fails the read.
        /// </summary>
        protected static bool ExecuteGetAll<T>(CommandQueue commandQueue, string command, int numberCount, ref T[] data, Action<T, double[]> setter, ICommunicationsContext context)
            where T : robo_data.named_orientation_t, new()
        {
            string reply;
            string cmd = "?" + command + "(ALL)";
            if (!Execute(commandQueue, cmd, out reply, context))
            {
                return false;
            }
            var result = new List<T>();
            foreach (string line in (reply ?? string.Empty).Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries))
            {
                T entry;
                if (!TryParseEntry(line, numberCount, setter, out entry))
                {
                    ReportError(context, cmd, Properties.Resources.StrInvalidResponse_ + line);
                    return false;
                }
                result.Add(entry);
            }
            data = result.ToArray();
            return true;
        }

        /// <summary>
        /// Reads i,"name",n1,n2,... with numberCount numbers; the first six are X..W unless a
        /// setter takes them all.
        /// </summary>
        public static bool TryParseEntry<T>(string line, int numberCount, Action<T, double[]> setter, out T entry)
            where T : robo_data.named_orientation_t, new()
        {
            entry = null;
            var m = s_regexEntry.Match(line);
            if (!m.Success)
            {
                return false;
            }
            string[] texts = m.Groups["v"].Value.Split(CommandData.split_ch_comma, StringSplitOptions.RemoveEmptyEntries);
            if (texts.Length != numberCount)
            {
                return false;
            }
            var numbers = new double[numberCount];
            for (int i = 0; i < numberCount; ++i)
            {
                numbers[i] = FromStringFromControllerToDouble(texts[i].Trim());
                if (double.IsNaN(numbers[i]))
                {
                    return false;
                }
            }
            entry = new T { address = int.Parse(m.Groups["i"].Value, CultureInfo.InvariantCulture), name = m.Groups["n"].Value };
            if (setter != null)
            {
                setter(entry, numbers);
            }
            else
            {
                entry.X = numbers[0];
                entry.Y = numbers[1];
                entry.Z = numbers[2];
                entry.U = numbers[3];
                entry.V = numbers[4];
                entry.W = numbers[5];
            }
            return true;
        }
    }
}
