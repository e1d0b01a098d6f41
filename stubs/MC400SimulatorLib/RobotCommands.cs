// Stands in for the motion controller (a device): its robot data - kinematic groups and their I/O, tool offsets,
// tool collision boxes, object and robot frames, collision objects, global targets (GTA/GTAJ), the jog inputs'
// INVERT_IN - kept as the commands set them and answered from; TCP_CALIBRATE computes a tool offset from the
// poses in TABLE. Each change is announced on channel 9 as "%[ROBOT]<type>:..." (with
// channel mode on). Read forms and the pose convention are this build's own (see 017's command classes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed class RobotMemory
    {
        public const int MaxGroups = 8;
        public const int MaxEntries = 32;   // tools, frames, collision objects
        public const int MaxTargets = 1000;

        public sealed class Entry
        {
            public string Name;
            public double[] Numbers;
        }

        public sealed class Group
        {
            public int Table;
            public int Type;
            public int[] Axes;
            public int Tool, ObjectFrame, RobotFrame, CollisionMask;
            public int[] Io = Enumerable.Repeat(-1, 11).ToArray();
        }

        // per command name (TOOL_OFFSET, ...): the entries that are set
        public readonly Dictionary<string, SortedDictionary<int, Entry>> Entries = new Dictionary<string, SortedDictionary<int, Entry>>();
        public readonly Dictionary<int, Group> Groups = new Dictionary<int, Group>();
        public readonly SortedDictionary<int, Entry> Targets = new SortedDictionary<int, Entry>();
        public readonly HashSet<int> JointTargets = new HashSet<int>();
        public readonly HashSet<int> InvertedInputs = new HashSet<int>();

        public SortedDictionary<int, Entry> Of(string command)
        {
            SortedDictionary<int, Entry> entries;
            if (!Entries.TryGetValue(command, out entries))
                Entries[command] = entries = new SortedDictionary<int, Entry>();
            return entries;
        }

        public Group GroupOfAxis(int axis)
        {
            return Groups.Values.FirstOrDefault(g => g.Type != 0 && g.Axes.Contains(axis));
        }
    }

    internal static class RobotCommands
    {
        private sealed class Kind
        {
            public string Code;       // the type in the channel 9 messages
            public int Numbers;       // numbers of an entry
            public int First;         // lowest index that can be set
        }

        private static readonly Dictionary<string, Kind> kinds = new Dictionary<string, Kind>
        {
            { "TOOL_OFFSET", new Kind { Code = "TO", Numbers = 6, First = 1 } },
            { "TOOL_COLLISION", new Kind { Code = "TC", Numbers = 6, First = 1 } },
            { "OBJECT_FRAME", new Kind { Code = "OF", Numbers = 6, First = 1 } },
            { "ROBOT_FRAME", new Kind { Code = "RF", Numbers = 6, First = 1 } },
            { "COLLISION_OBJECT", new Kind { Code = "CO", Numbers = 9, First = 0 } },
        };

        private static readonly string[] others = { "KINEMATIC_GROUP", "KINEMATIC_GROUP_IO", "GTA", "GTAJ", "TCP_CALIBRATE", "INVERT_IN" };

        // the robot commands, as the token table lists them (INVERT_IN is among its functions)
        public static IEnumerable<string> Names { get { return kinds.Keys.Concat(others.Where(n => n != "INVERT_IN")); } }

        // Runs the statement if it is one of the robot commands (or INVERT_IN(n,state)).
        public static bool TryExecute(ControllerMemory memory, string statement, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            var s = new Scanner(statement, memory);
            bool query = s.Accept('?');
            string word = s.PeekWord(true);
            if (word == null || (query && !kinds.ContainsKey(word) && word != "GTA" && word != "GTAJ"))
                return false;
            if (!kinds.ContainsKey(word) && !others.Contains(word))
                return false;
            if (word == "INVERT_IN" && (statement.IndexOf(',') < 0))
                return false;   // INVERT_IN(n) alone is a value, read by PRINT
            var args = Arguments(s);
            var robot = memory.Robot;
            var text = new StringBuilder();
            var messages = new List<string>();
            Kind kind;
            if (kinds.TryGetValue(word, out kind))
                Entry(robot, word, kind, query, args, s, text, messages);
            else
            {
                switch (word)
                {
                    case "KINEMATIC_GROUP": KinematicGroup(robot, args, s, text, messages); break;
                    case "KINEMATIC_GROUP_IO": KinematicGroupIo(robot, args, s, text, messages); break;
                    case "GTA":
                    case "GTAJ": Targets(robot, word == "GTAJ", query, args, s, text, messages); break;
                    case "TCP_CALIBRATE": Calibrate(memory, args, s, parseOnly); break;
                    case "INVERT_IN":
                        s.ExpectEnd();
                        if (args.Count != 2)
                            throw ControllerError.OperandExpected();
                        if (!parseOnly)
                        {
                            if (Number(args[1]) != 0) robot.InvertedInputs.Add(Index(args[0], 0, 65535));
                            else robot.InvertedInputs.Remove(Index(args[0], 0, 65535));
                        }
                        break;
                }
            }
            if (parseOnly)
                return true;
            output.Append(text);
            if (session != null && session.ChannelMode)
                foreach (var message in messages)
                    session.Send(9, "%[ROBOT]" + message + "\n\x14");
            return true;
        }

        // "(a, b, ...)": numbers, strings, ALL / ON / OFF; an empty argument is null.
        private static List<object> Arguments(Scanner s)
        {
            var args = new List<object>();
            if (!s.Accept('('))
                return args;
            if (s.Accept(')'))
                return args;
            do
            {
                char c = s.Peek();
                if (c == ',' || c == ')')
                    args.Add(null);
                else if (s.AcceptWord("ALL"))
                    args.Add("ALL");
                else if (s.AcceptWord("ON"))
                    args.Add(-1.0);
                else if (s.AcceptWord("OFF"))
                    args.Add(0.0);
                else
                    args.Add(s.Expression());
            }
            while (s.Accept(','));
            s.Expect(')');
            return args;
        }

        private static double Number(object value)
        {
            if (value == null)
                throw ControllerError.OperandExpected();
            return Scanner.ToNumber(value);
        }

        private static int Index(object value, int first, int last)
        {
            int index = Scanner.ToInteger(Number(value));
            if (index < first || index > last)
                throw ControllerError.OutOfRange();
            return index;
        }

        private static string Format(double value)
        {
            return value.ToString("0.0###############", CultureInfo.InvariantCulture);
        }

        private static string EntryText(int index, RobotMemory.Entry entry)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},\"{1}\",{2}", index, entry.Name, string.Join(",", entry.Numbers.Select(Format)));
        }

        // The axis of "... AXIS(a)", which must belong to a kinematic group.
        private static RobotMemory.Group AxisGroup(RobotMemory robot, Scanner s, out int axis)
        {
            if (!s.AcceptWord("AXIS"))
                throw ControllerError.OperandExpected();
            axis = s.ReadIndex();
            s.ExpectEnd();
            var group = robot.GroupOfAxis(axis);
            if (group == null)
                throw ControllerError.OutOfRange();
            return group;
        }

        private static void Entry(RobotMemory robot, string command, Kind kind, bool query, List<object> args, Scanner s, StringBuilder text, List<string> messages)
        {
            var entries = robot.Of(command);
            int last = RobotMemory.MaxEntries - 1;
            if (query)
            {
                s.ExpectEnd();
                if (args.Count != 1 || !"ALL".Equals(args[0]))
                    throw ControllerError.OperandExpected();
                foreach (var e in entries)
                    text.Append(EntryText(e.Key, e.Value)).Append("\r\n");
                return;
            }
            if (args.Count == 1 && Number(args[0]) == -2)
            {
                // all entries go; those active for a group go back to none
                s.ExpectEnd();
                entries.Clear();
                foreach (var g in robot.Groups.Values)
                    Deactivate(command, g, null);
                messages.Add(string.Format(CultureInfo.InvariantCulture, "{0}:CLEAR,{1},{2}", kind.Code, kind.First, last));
                return;
            }
            if (args.Count == 1 || (command == "COLLISION_OBJECT" && args.Count == 2 && Number(args[0]) == -1))
            {
                // activation for the robot of an axis (COLLISION_OBJECT(-1,i): deactivation)
                bool deactivate = args.Count == 2;
                int index = Index(args[args.Count - 1], 0, last);
                int axis;
                var group = AxisGroup(robot, s, out axis);
                if (index != 0 && !entries.ContainsKey(index) && !deactivate)
                    throw ControllerError.OutOfRange();
                switch (command)
                {
                    case "TOOL_OFFSET": group.Tool = index; break;
                    case "OBJECT_FRAME": group.ObjectFrame = index; break;
                    case "ROBOT_FRAME": group.RobotFrame = index; break;
                    case "COLLISION_OBJECT":
                        group.CollisionMask = deactivate ? group.CollisionMask & ~(1 << index) : group.CollisionMask | (1 << index);
                        break;
                    default: throw ControllerError.NotRecognised();
                }
                messages.Add(string.Format(CultureInfo.InvariantCulture, "{0}:{1},{2},{3}", kind.Code, deactivate ? "INACTIVE" : "ACTIVE", index, axis));
                return;
            }
            if (args.Count == 2 && Number(args[1]) == -1)
            {
                s.ExpectEnd();
                int index = Index(args[0], kind.First, last);
                entries.Remove(index);
                foreach (var g in robot.Groups.Values)
                    Deactivate(command, g, index);
                messages.Add(string.Format(CultureInfo.InvariantCulture, "{0}:CLEAR,{1},{1}", kind.Code, index));
                return;
            }
            {
                s.ExpectEnd();
                int index = Index(args[0], kind.First, last);
                int at = 1;
                string name = string.Empty;
                if (args.Count > 1 && args[1] is string)
                {
                    name = (string)args[1];
                    at = 2;
                }
                if (args.Count - at != kind.Numbers)
                    throw ControllerError.OperandExpected();
                var entry = new RobotMemory.Entry { Name = name, Numbers = args.Skip(at).Select(Number).ToArray() };
                entries[index] = entry;
                messages.Add(kind.Code + ":DATA," + EntryText(index, entry));
            }
        }

        // What was active for a group and is gone is none again (index null: all of the kind).
        private static void Deactivate(string command, RobotMemory.Group g, int? index)
        {
            switch (command)
            {
                case "TOOL_OFFSET": if (index == null || g.Tool == index) g.Tool = 0; break;
                case "OBJECT_FRAME": if (index == null || g.ObjectFrame == index) g.ObjectFrame = 0; break;
                case "ROBOT_FRAME": if (index == null || g.RobotFrame == index) g.RobotFrame = 0; break;
                case "COLLISION_OBJECT": g.CollisionMask = index == null ? 0 : g.CollisionMask & ~(1 << index.Value); break;
            }
        }

        private static void KinematicGroup(RobotMemory robot, List<object> args, Scanner s, StringBuilder text, List<string> messages)
        {
            s.ExpectEnd();
            if (args.Count == 0)
                throw ControllerError.OperandExpected();
            int index = Index(args[0], 0, RobotMemory.MaxGroups - 1);
            RobotMemory.Group group;
            robot.Groups.TryGetValue(index, out group);
            if (args.Count == 1)
            {
                if (group == null || group.Type == 0)
                    text.Append(index).Append(",-1,0\r\n0,0,0,0\r\n");
                else
                    text.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},{2}{3}\r\n{4},{5},{6},{7}\r\n", index, group.Table, group.Type,
                        string.Concat(group.Axes.Select(a => "," + a)), group.Tool, group.ObjectFrame, group.RobotFrame, group.CollisionMask);
                return;
            }
            if (args.Count == 2 && Number(args[1]) == -1)
            {
                if (group != null)
                {
                    group.Type = 0;
                    group.Axes = new int[0];
                    group.Tool = group.ObjectFrame = group.RobotFrame = group.CollisionMask = 0;
                }
                messages.Add(string.Format(CultureInfo.InvariantCulture, "KG:CLEAR,{0},{0}", index));
                return;
            }
            if (args.Count < 4)
                throw ControllerError.OperandExpected();
            int table = args[1] == null ? -1 : Index(args[1], 0, ControllerMemory.TableSize - 1);
            int type = Index(args[2], 1, 255);
            int[] axes = args.Skip(3).Select(a => Index(a, 0, ControllerMemory.AxisCount - 1)).ToArray();
            // an axis belongs to one group only
            if (axes.Distinct().Count() != axes.Length || robot.Groups.Any(g => g.Key != index && g.Value.Type != 0 && g.Value.Axes.Intersect(axes).Any()))
                throw ControllerError.OutOfRange();
            if (group == null)
                robot.Groups[index] = group = new RobotMemory.Group();
            group.Table = table;
            group.Type = type;
            group.Axes = axes;
            messages.Add(string.Format(CultureInfo.InvariantCulture, "KG:DATA,{0},{1},{2}{3}", index, table, type, string.Concat(axes.Select(a => "," + a))));
        }

        private static void KinematicGroupIo(RobotMemory robot, List<object> args, Scanner s, StringBuilder text, List<string> messages)
        {
            s.ExpectEnd();
            if (args.Count != 1 && args.Count != 12)
                throw ControllerError.OperandExpected();
            int index = Index(args[0], 0, RobotMemory.MaxGroups - 1);
            RobotMemory.Group group;
            if (!robot.Groups.TryGetValue(index, out group))
                robot.Groups[index] = group = new RobotMemory.Group { Axes = new int[0] };
            if (args.Count == 12)
            {
                group.Io = args.Skip(1).Select(a => Index(a, -1, 65535)).ToArray();
                messages.Add("KG:IO," + index + "," + string.Join(",", group.Io));
            }
            else
                text.Append(index).Append(',').Append(string.Join(",", group.Io)).Append("\r\n");
        }

        // GTA(i) = x,y,z,u,v,w[,"name"]; GTA(a,b).active = FALSE; ?GTA(a,b); ?GTA(a,b).active
        private static void Targets(RobotMemory robot, bool joint, bool query, List<object> args, Scanner s, StringBuilder text, List<string> messages)
        {
            bool active = false;
            if (s.Accept('.'))
            {
                if (!s.AcceptWord("ACTIVE"))
                    throw ControllerError.NotRecognised();
                active = true;
            }
            int first = Index(args.Count > 0 ? args[0] : null, 0, int.MaxValue);
            int last = args.Count > 1 ? Index(args[1], first, int.MaxValue) : first;
            if (args.Count > 2)
                throw ControllerError.ExtraCharacters();
            if (query)
            {
                s.ExpectEnd();
                var selected = robot.Targets.Where(t => t.Key >= first && t.Key <= last && robot.JointTargets.Contains(t.Key) == joint);
                if (!active)
                {
                    foreach (var t in selected)
                        text.Append(EntryText(t.Key, t.Value)).Append("\r\n");
                    return;
                }
                var words = new uint[(last - first) / 32 + 1];
                foreach (var t in selected)
                    words[(t.Key - first) / 32] |= 1u << ((t.Key - first) % 32);
                text.Append(string.Join(",", words)).Append("\r\n");
                return;
            }
            if (!s.Accept('='))
                throw ControllerError.AssignmentExpected();
            if (active)
            {
                // only clearing a range is a command
                if (Scanner.ToNumber(s.Expression()) != 0)
                    throw ControllerError.OutOfRange();
                s.ExpectEnd();
                foreach (int i in robot.Targets.Keys.Where(i => i >= first && i <= last).ToArray())
                {
                    robot.Targets.Remove(i);
                    robot.JointTargets.Remove(i);
                }
                messages.Add(string.Format(CultureInfo.InvariantCulture, "{0}:CLEAR,{1},{2}", joint ? "GTAJ" : "GTA", first, Math.Min(last, RobotMemory.MaxTargets - 1)));
                return;
            }
            if (args.Count != 1 || first >= RobotMemory.MaxTargets)
                throw ControllerError.OutOfRange();
            var numbers = new List<double>();
            string name = string.Empty;
            do
            {
                object value = s.Expression();
                if (value is string)
                {
                    name = (string)value;
                    break;
                }
                numbers.Add(Scanner.ToNumber(value));
            }
            while (s.Accept(','));
            s.ExpectEnd();
            if (numbers.Count != 6)
                throw ControllerError.OperandExpected();
            var entry = new RobotMemory.Entry { Name = name, Numbers = numbers.ToArray() };
            robot.Targets[first] = entry;
            if (joint) robot.JointTargets.Add(first); else robot.JointTargets.Remove(first);
            messages.Add((joint ? "GTAJ" : "GTA") + ":DATA," + EntryText(first, entry));
        }

        // TCP_CALIBRATE(src, dst, count[, axis]): from count flange poses X,Y,Z,U,V,W (TABLE(src) on) at which the tool
        // tip touched one point, the tool offset t and that point q with p + R t = q for every pose, least squares;
        // TABLE(dst..dst+3) = t and the largest distance of a pose's tip from q. U, V, W are degrees about X, Y, Z,
        // applied as R = Rz(W) Ry(V) Rx(U). With an axis (1..3 = X..Z) the offset along it is 0 (it is not seen by
        // turns about that axis).
        private static void Calibrate(ControllerMemory memory, List<object> args, Scanner s, bool parseOnly)
        {
            s.ExpectEnd();
            if (args.Count != 3 && args.Count != 4)
                throw ControllerError.OperandExpected();
            int src = Scanner.ToInteger(Number(args[0])), dst = Scanner.ToInteger(Number(args[1])), count = Scanner.ToInteger(Number(args[2]));
            int fixedAxis = args.Count == 4 ? Index(args[3], 1, 3) - 1 : -1;
            if (count < 3)
                throw ControllerError.OutOfRange();
            Scanner.TableIndex(src);
            Scanner.TableIndex(src + 6 * count - 1);
            Scanner.TableIndex(dst);
            Scanner.TableIndex(dst + 3);
            if (parseOnly)
                return;
            var rotations = new double[count][,];
            var positions = new double[count][];
            for (int i = 0; i < count; i++)
            {
                Func<int, double> at = k => memory.GetTable(src + 6 * i + k);
                positions[i] = new[] { at(0), at(1), at(2) };
                rotations[i] = Rotation(at(3), at(4), at(5));
            }
            // unknowns: t (less the fixed axis), then q; rows: (R_i t - q) = -p_i
            var columns = Enumerable.Range(0, 3).Where(k => k != fixedAxis).ToArray();
            int n = columns.Length + 3;
            var normal = new double[n, n + 1];
            for (int i = 0; i < count; i++)
                for (int r = 0; r < 3; r++)
                {
                    var row = new double[n + 1];
                    for (int c = 0; c < columns.Length; c++)
                        row[c] = rotations[i][r, columns[c]];
                    row[columns.Length + r] = -1;
                    row[n] = -positions[i][r];
                    for (int a = 0; a < n; a++)
                        for (int b = 0; b <= n; b++)
                            normal[a, b] += row[a] * row[b];
                }
            var x = Solve(normal, n);
            var t = new double[3];
            for (int c = 0; c < columns.Length; c++)
                t[columns[c]] = x[c];
            var q = new[] { x[columns.Length], x[columns.Length + 1], x[columns.Length + 2] };
            double deviation = 0;
            for (int i = 0; i < count; i++)
            {
                double d = 0;
                for (int r = 0; r < 3; r++)
                {
                    double tip = positions[i][r] + rotations[i][r, 0] * t[0] + rotations[i][r, 1] * t[1] + rotations[i][r, 2] * t[2];
                    d += (tip - q[r]) * (tip - q[r]);
                }
                deviation = Math.Max(deviation, Math.Sqrt(d));
            }
            memory.SetTable(dst, t[0]);
            memory.SetTable(dst + 1, t[1]);
            memory.SetTable(dst + 2, t[2]);
            memory.SetTable(dst + 3, deviation);
        }

        public static double[,] Rotation(double u, double v, double w)
        {
            double a = u * Math.PI / 180, b = v * Math.PI / 180, c = w * Math.PI / 180;
            double ca = Math.Cos(a), sa = Math.Sin(a), cb = Math.Cos(b), sb = Math.Sin(b), cc = Math.Cos(c), sc = Math.Sin(c);
            return new[,]
            {
                { cc * cb, cc * sb * sa - sc * ca, cc * sb * ca + sc * sa },
                { sc * cb, sc * sb * sa + cc * ca, sc * sb * ca - cc * sa },
                { -sb, cb * sa, cb * ca },
            };
        }

        // Gauss-Jordan with partial pivoting on the augmented n x (n+1) matrix; a singular system (poses that do
        // not turn enough) is out of range.
        private static double[] Solve(double[,] m, int n)
        {
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                    if (Math.Abs(m[r, col]) > Math.Abs(m[pivot, col]))
                        pivot = r;
                if (Math.Abs(m[pivot, col]) < 1e-9)
                    throw ControllerError.OutOfRange();
                for (int c = 0; c <= n; c++)
                {
                    double tmp = m[col, c];
                    m[col, c] = m[pivot, c];
                    m[pivot, c] = tmp;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == col)
                        continue;
                    double f = m[r, col] / m[col, col];
                    for (int c = col; c <= n; c++)
                        m[r, c] -= f * m[col, c];
                }
            }
            var x = new double[n];
            for (int r = 0; r < n; r++)
                x[r] = m[r, n] / m[r, r];
            return x;
        }
    }
}
