// Stands in for the motion controller (a device): runs one command line - PRINT, assignments to VR, TABLE, AOUT and
// system variables, TABLE writes, OP, the program commands (NEW, SELECT, DIR, LIST, COMPILE, LOAD_PROJECT, the
// "!"/"&" program editing), FILE, EXECUTE, MPE, the Ethernet interface's settings and endpoints' parameters
// (ETHERNET), the token table (TOKENTABLE), the I/O map (IOMAP), the motion commands (CommandInterpreter.Motion.cs),
// the commands of its run state (CommandInterpreter.Processes.cs), the directory's and the firmware's commands
// (CommandInterpreter.Directory.cs, CommandInterpreter.System.cs) - against the controller's memory and returns what
// it prints. "IF condition THEN statement" runs the statement where the condition is true.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private readonly ControllerMemory memory;

        // the commands and functions this controller runs, as its token table lists them
        private static readonly string[] commands = { "PRINT", "NEW", "SELECT", "DIR", "LIST", "COMPILE", "OP", "IF", "LOAD_PROJECT",
            "PRMBLK", "SCOPE", "TRIGGER",
            "MPE", "FILE", "EXECUTE", "ETHERNET", "ETHERCAT", "MOVE", "MOVETEST", "HALT", "TABLEVALUES", "TABLE", "TOKENTABLE",
            "IOMAP",
            "RUN", "STOP", "STEPLINE", "STEPINTO", "TRON", "TROFF", "SETLINE", "RS", "PROCESS", "RUNTYPE", "AUTORUN", "BREAK_ADD", "BREAK_DELETE", "BREAK_LIST", "BREAK_RESET", "LOCK", "UNLOCK", "DATUM", "EX", "TABLE_PROTECT", "HMI_SERVER",
            "RENAME", "COPY", "LIST_GLOBAL", "FUNCTION_LIST", "PROJECT_KEY", "SET_ENCRYPTION_KEY", "FEATURE_ENABLE",
            "CHANNEL_WRITE", "LOADSYSTEM", "STORE", "RUN_SYSTEM" };
        private static readonly string[] functions = { "VR", "READ_OP", "IN", "AIN", "AOUT", "ABS", "INT", "SQR", "INVERT_IN",
            "DATE", "TIME", "LOOKUP" };

        public CommandInterpreter(ControllerMemory memory)
        {
            this.memory = memory;
        }

        // Runs a whole line; an error ends it and is printed as "%[COMMAND n] text".
        public string Execute(string line, ControllerSession session)
        {
            var output = new StringBuilder();
            lock (memory.Sync)
            {
                try
                {
                    ExecuteLine(line, session, output, false);
                }
                catch (ControllerError e)
                {
                    output.Append("%[COMMAND ").Append(e.Code).Append("] ").Append(e.Message).Append("\r\n");
                }
            }
            return output.ToString();
        }

        private void ExecuteLine(string line, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            string trimmed = line.Trim();
            if (SetClock(trimmed, parseOnly))
                return;
            if (trimmed.StartsWith("!") || trimmed.StartsWith("&"))
            {
                if (!parseOnly)
                    ProgramEdit(trimmed, session, output);
                return;
            }
            foreach (var statement in SplitStatements(line))
            {
                if (statement.Trim().Length != 0)
                    Statement(statement, session, output, parseOnly);
            }
        }

        // Statements are separated by ':' outside quotes.
        private static IEnumerable<string> SplitStatements(string line)
        {
            int start = 0;
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                    inQuotes = !inQuotes;
                else if (line[i] == ':' && !inQuotes)
                {
                    yield return line.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return line.Substring(start);
        }

        private void Statement(string statement, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            if (SystemStatement(statement, session, output, parseOnly))
                return;
            if (RobotCommands.TryExecute(memory, statement, session, output, parseOnly))
                return;
            var s = new Scanner(statement, memory);
            if (s.Accept('?') || s.AcceptWord("PRINT"))
            {
                if (EtherCATFunction(s, output, parseOnly))
                    return;
                Print(s, parseOnly ? new StringBuilder() : output);
                return;
            }
            int save = s.Position;
            string word = s.PeekWord(true);
            if (RunStateCommand(word, s, session, output, parseOnly))
                return;
            switch (word)
            {
                case "NEW": New(s, output, parseOnly); return;
                case "SELECT": Select(s, output, parseOnly); return;
                case "DIR": Dir(s, output); return;
                case "LIST": List(s, output); return;
                case "COMPILE": Compile(s, parseOnly); return;
                case "OP": Output(s, parseOnly); return;
                case "IF": If(s, session, output, parseOnly); return;
                case "LOAD_PROJECT": LoadProject(s, session, parseOnly); return;
                case "MPE": Mpe(s, session, parseOnly); return;
                case "FILE": File(s, output, parseOnly); return;
                case "EXECUTE": Execute(s, session, output, parseOnly); return;
                case "ETHERNET": Ethernet(s, output, parseOnly); return;
                case "TOKENTABLE": TokenTable(s, output, parseOnly); return;
                case "IOMAP": IoMap(s, output, parseOnly); return;
                case "ETHERCAT":
                    // a statement (a program's line): the function runs, its reply is not printed
                    s.Position = save;
                    if (EtherCATFunction(s, new StringBuilder(), parseOnly))
                        return;
                    break;
                case "NODE_PROFILE": NodeProfile(s, parseOnly); return;
                case "MOVE": Move(s, parseOnly); return;
                case "MOVETEST": MoveTest(s, parseOnly); return;
                case "HALT": Halt(s, parseOnly); return;
                case "TABLEVALUES": TableValues(s, output, parseOnly); return;
                case "PRMBLK": ParamBlock(s, output, parseOnly); return;
                case "SCOPE": Scope(s, parseOnly); return;
                case "TRIGGER": Trigger(s, parseOnly); return;
                case "TABLE":
                    if (s.Peek() == '(' && !HasAssignment(statement))
                    {
                        TableWrite(s, parseOnly);
                        return;
                    }
                    break;
            }
            s.Position = save;
            Assignment(s, parseOnly);
        }

        // Is there a '=' outside brackets and quotes, i.e. an assignment rather than a TABLE write?
        private static bool HasAssignment(string statement)
        {
            int depth = 0;
            bool inQuotes = false;
            foreach (char c in statement)
            {
                if (c == '"') inQuotes = !inQuotes;
                else if (inQuotes) continue;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == '=' && depth == 0) return true;
            }
            return false;
        }

        #region values

        private void Print(Scanner s, StringBuilder output)
        {
            bool newLine = true;
            while (!s.AtEnd)
            {
                s.BeginValue();
                object value = s.Expression();
                bool integer = s.IsIntegerVariable;
                int width = -1, decimals = -1;
                if (s.Accept('['))
                {
                    decimals = s.ReadInteger();
                    if (s.Accept(','))
                    {
                        width = decimals;
                        decimals = s.ReadInteger();
                    }
                    s.Expect(']');
                }
                string text = value is string ? (string)value : value is ulong ? ((ulong)value).ToString(CultureInfo.InvariantCulture)
                    : FormatNumber((double)value, decimals < 0 ? (integer ? 0 : 4) : decimals);
                if (width > 0)
                    text = text.PadLeft(width);
                output.Append(text);
                newLine = true;
                if (s.Accept(';') || s.Accept(','))
                    newLine = false;
                else if (!s.AtEnd)
                    throw ControllerError.ExtraCharacters();
            }
            if (newLine)
                output.Append("\r\n");
        }

        private static string FormatNumber(double value, int decimals)
        {
            if (decimals > 15)
                decimals = 15;
            return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        private void Assignment(Scanner s, bool parseOnly)
        {
            string word = s.PeekWord(true);
            if (word == null)
                throw ControllerError.NotRecognised();
            Action<object> store;
            if (word == "VR")
            {
                int index = Scanner.VrIndex(s.ReadIndex());
                store = v => memory.Vr[index] = Scanner.ToNumber(v);
            }
            else if (word == "TABLE")
            {
                int index = Scanner.TableIndex(s.ReadIndex());
                store = v => memory.SetTable(index, Scanner.ToNumber(v));
            }
            else if (word == "AOUT")
            {
                int channel = Scanner.AnalogueIndex(s.ReadIndex(), true);
                store = v => memory.AnalogueOutputs[channel - ControllerMemory.AnalogueInputCount] = AnalogueValue(v);
            }
            else
            {
                var info = memory.FindSystemVariable(word);
                if (info == null)
                    throw ControllerError.NotRecognised();
                int index = s.SystemVariableIndex(info);
                if (info.ReadOnly)
                    throw ControllerError.ReadOnly();
                store = v => memory.SetSystemVariable(info, index, info.Default is string ? TextValue(v) : Scanner.ToNumber(v));
            }
            if (!s.Accept('='))
                throw ControllerError.AssignmentExpected();
            object value = s.Expression();
            s.ExpectEnd();
            if (!parseOnly)
                store(value);
        }

        // a text variable's value: a string only
        private static string TextValue(object value)
        {
            if (!(value is string))
                throw ControllerError.InvalidMix();
            return (string)value;
        }

        // an analogue output's value: bipolar, in the range of its bits
        private static int AnalogueValue(object value)
        {
            int v = Scanner.ToInteger(value);
            if (v < -(1 << (ControllerMemory.AnalogueBits - 1)) || v >= 1 << (ControllerMemory.AnalogueBits - 1))
                throw ControllerError.OutOfRange();
            return v;
        }

        // TABLE(start, v0, v1, ...) writes consecutive entries.
        private void TableWrite(Scanner s, bool parseOnly)
        {
            s.Expect('(');
            int start = s.ReadInteger();
            var values = new List<double>();
            while (s.Accept(','))
                values.Add(Scanner.ToNumber(s.Expression()));
            s.Expect(')');
            s.ExpectEnd();
            Scanner.TableIndex(start);
            Scanner.TableIndex(start + Math.Max(0, values.Count - 1));
            if (!parseOnly)
                for (int i = 0; i < values.Count; i++)
                    memory.SetTable(start + i, values[i]);
        }

        // OP(n, v) sets output n on (v <> 0) or off; OP(first, last, bits) sets outputs first..last from the bits of
        // the value, first the lowest
        private void Output(Scanner s, bool parseOnly)
        {
            s.Expect('(');
            int first = Scanner.OutputIndex(s.ReadInteger());
            s.Expect(',');
            long value = s.ReadInteger();
            int last = first;
            if (s.Accept(','))
            {
                last = Scanner.OutputIndex((int)value);
                value = s.ReadInteger();
            }
            else
                value = value != 0 ? 1 : 0;
            s.Expect(')');
            s.ExpectEnd();
            if (last < first)
                throw ControllerError.OutOfRange();
            if (!parseOnly)
                for (int i = first; i <= last; i++)
                    memory.Outputs[i] = ((value >> (i - first)) & 1) != 0;
        }

        // IF condition THEN statement: the statement runs where the condition is true (not 0)
        private void If(Scanner s, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            bool condition = Scanner.ToNumber(s.Expression()) != 0;
            if (!s.AcceptWord("THEN"))
                throw ControllerError.NotRecognised();
            if (condition)
                Statement(s.Rest, session, output, parseOnly);
        }

        #endregion

        #region programs

        private static string ProgramName(Scanner s)
        {
            string name = s.Peek() == '"' ? s.ReadString() : s.PeekWord(true);
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                throw ControllerError.InvalidProgramName();
            return name;
        }

        private void New(Scanner s, StringBuilder output, bool parseOnly)
        {
            string name = s.AtEnd ? null : ProgramName(s);
            s.ExpectEnd();
            if (parseOnly)
                return;
            if (name == null || string.Equals(name, "ALL", StringComparison.OrdinalIgnoreCase))
                memory.DeleteAllPrograms();
            else
                RemoveProgram(name);
            output.Append("OK\r\n");
        }

        private void Select(Scanner s, StringBuilder output, bool parseOnly)
        {
            string name = ProgramName(s);
            int type = -1;
            if (s.Accept(','))
                type = s.ReadInteger();
            s.ExpectEnd();
            if (parseOnly)
                return;
            var program = memory.GetOrCreateProgram(name, Math.Max(type, 0));
            if (type >= 0)
                program.Type = type;
            memory.SelectedProgram = program.Name;
            output.Append(name).Append(" selected");
        }

        private static bool IsEditable(ControllerProgram p)
        {
            return p.IsText && p.Type != 1 && p.Type != 13 && p.Type != 24;
        }

        // The header gives the count, the free memory and whether MC_CONFIG changed; then one line per entry.
        private void Dir(Scanner s, StringBuilder output)
        {
            string mode = s.PeekWord(true);
            s.ExpectEnd();
            var lines = new List<string>();
            switch (mode)
            {
                case null:
                    lines.AddRange(memory.Programs.Select(p => string.Format("{0},{1},{2},{3}", p.Name, p.CodeSize, p.CompiledSize, IsAutorun(p) ? 1 : 0)));
                    break;
                case "X":
                case "A":
                case "B":
                    lines.AddRange(memory.Programs.Select(p => string.Format("{0},{1},{2},{3},{4},{5},{6}", p.Name, p.CodeSize, p.CompiledSize, AutorunProcess(p), p.Type, IsEditable(p) ? 1 : 0, IsAutorun(p) ? 1 : 0)));
                    break;
                case "S":
                    break;
                case "D":
                case "F":
                    lines.AddRange(memory.Files.Select(f => string.Format("{0},{1},0,0", f.Key, f.Value.Length)));
                    break;
                default:
                    throw ControllerError.NotRecognised();
            }
            lines.Insert(0, string.Format(CultureInfo.InvariantCulture, "{0},{1},0", lines.Count, memory.GetSystemVariable(memory.FindSystemVariable("FREE"), 0)));
            output.Append(string.Join("\r\n", lines));
        }

        private void List(Scanner s, StringBuilder output)
        {
            string name = s.AtEnd ? memory.SelectedProgram : ProgramName(s);
            s.ExpectEnd();
            var program = FindProgram(name);
            foreach (var line in program.Lines)
                output.Append(line).Append("\r\n");
        }

        // COMPILE compiles the selected program
        private void Compile(Scanner s, bool parseOnly)
        {
            s.ExpectEnd();
            var program = memory.SelectedProgram == null ? null : memory.FindProgram(memory.SelectedProgram);
            if (program == null)
                throw ControllerError.NoProgramSelected();
            if (!parseOnly)
                Compile(program);
        }

        // the program is compiled until its content changes; "%[COMPILE NAME SUCCESS size]" on channel 9 tells of it
        private void Compile(ControllerProgram program)
        {
            program.CompiledChecksum = program.Checksum;
            memory.Firmware.WriteLine(9, string.Format("%[COMPILE {0} SUCCESS {1}]", program.Name, program.CompiledSize));
        }

        // LOAD_PROJECT(0) loads on this channel, (1) and (2) on channel -1; what the load erases, its stream says (BS).
        private void LoadProject(Scanner s, ControllerSession session, bool parseOnly)
        {
            int mode = s.ReadIndex();
            s.ExpectEnd();
            if (mode < 0 || mode > 2)
                throw ControllerError.OutOfRange();
            if (parseOnly)
                return;
            session.AfterReply(() => session.StartFastLoad(session.ChannelMode ? -1 : 0));
        }

        private static readonly Regex editLine = new Regex(@"^(\d+)([ri]),(.*)$", RegexOptions.Singleline);
        private static readonly Regex editRange = new Regex(@"^(\d+)(?:,(\d+|-1))?([ldvu])$");     // -1: the last line

        // "!NAME,args" edits the program NAME, "&args" the selected one.
        private void ProgramEdit(string command, ControllerSession session, StringBuilder output)
        {
            string args;
            ControllerProgram program = null;
            string name;
            if (command[0] == '!')
            {
                int comma = command.IndexOf(',');
                if (comma < 0)
                    throw ControllerError.NotRecognised();
                name = command.Substring(1, comma - 1).Trim();
                args = command.Substring(comma + 1);
            }
            else
            {
                name = memory.SelectedProgram;
                args = command.Substring(1);
            }
            switch (args)
            {
                case "M":   // commit: the memory here needs nothing written
                    return;
                case "C":
                    output.Append(memory.SelectedProgram ?? string.Empty);
                    return;
                case "q":
                    output.Append("0");
                    return;
                case "k":
                    output.Append(memory.Programs.Aggregate(0, (sum, p) => (sum + p.Checksum) & 0x7FFFFFFF));
                    return;
            }
            if (name != null)
                program = memory.FindProgram(name);
            if (program == null)
                throw name == null ? ControllerError.NoProgramSelected() : ControllerError.ProgramNotFound();

            switch (args)
            {
                case "z":
                    output.Append(program.Checksum);
                    return;
                case "n":
                    output.Append(program.IsText ? program.Lines.Count : program.Data.Length);
                    return;
                case "T":
                    output.Append("0");
                    return;
                case "v":
                case "u":
                case "w":
                    return;     // programs here hold no variables the controller has compiled
            }

            var m = editLine.Match(args);
            if (m.Success)
            {
                int n = int.Parse(m.Groups[1].Value);
                if (!program.IsText || n > program.Lines.Count)
                    throw ControllerError.InvalidLineNumber();
                if (m.Groups[2].Value == "r" && n < program.Lines.Count)
                    program.Lines[n] = m.Groups[3].Value;
                else
                    program.Lines.Insert(n, m.Groups[3].Value);
                program.Stored = DateTime.UtcNow;
                return;
            }

            m = editRange.Match(args);
            if (!m.Success)
                throw ControllerError.NotRecognised();
            int from = int.Parse(m.Groups[1].Value);
            bool block = m.Groups[2].Success;
            int to = block ? int.Parse(m.Groups[2].Value) : from;
            if (to == -1 && program.IsText)
            {
                to = program.Lines.Count - 1;
                if (from == to + 1)
                    return;     // from the end on there is nothing
            }
            switch (m.Groups[3].Value)
            {
                case "l":
                    if (!block)
                    {
                        if (!program.IsText || from >= program.Lines.Count)
                            throw ControllerError.InvalidLineNumber();
                        output.Append(program.Lines[from]).Append("\r\n");
                    }
                    else
                    {
                        string text = ListBlock(program, from, to);
                        // with channel mode on the block goes on channel -1, framed by STX and ETX
                        if (session.ChannelMode)
                            session.Send(-1, "\x02" + text + "\x03");
                        else
                            output.Append(text);
                    }
                    return;
                case "d":
                    if (!program.IsText || from > to || to >= program.Lines.Count)
                        throw ControllerError.InvalidLineNumber();
                    program.Lines.RemoveRange(from, to - from + 1);
                    program.Stored = DateTime.UtcNow;
                    return;
                default:
                    return;     // variable lists by index: none
            }
        }

        private static string ListBlock(ControllerProgram program, int from, int to)
        {
            if (program.IsText)
            {
                var sb = new StringBuilder();
                for (int i = from; i <= to && i < program.Lines.Count; i++)
                    sb.Append(program.Lines[i]).Append("\r\n");
                return sb.ToString();
            }
            // bytes of a binary program: the count in two 6-bit characters, then the bytes encoded
            int count = Math.Max(0, Math.Min(to, program.Data.Length - 1) - from + 1);
            var bytes = new byte[count];
            Array.Copy(program.Data, from, bytes, 0, count);
            return string.Concat((char)((count & 0x3F) + 0x20), (char)(((count >> 6) & 0x3F) + 0x20)) + Crc16.Encode64(bytes, false);
        }

        #endregion

        private void Mpe(Scanner s, ControllerSession session, bool parseOnly)
        {
            int mode = s.ReadIndex();
            s.ExpectEnd();
            if (mode < 0 || mode > 5)
                throw ControllerError.OutOfRange();
            if (!parseOnly)
                session.AfterReply(() => session.ChannelMode = mode != 0);
        }

        private void Execute(Scanner s, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            string command = s.ReadString();
            bool parse = false;
            if (s.Accept(','))
                parse = s.ReadInteger() == 0;
            s.ExpectEnd();
            ExecuteLine(command, session, output, parseOnly || parse);
        }

        // ETHERNET(0, slot, function) prints a setting of the slot's Ethernet interface; ETHERNET(1 or 2, slot, function,
        // values) sets it (an address as its four numbers, the MAC address as its six; the interface's firmware version
        // is read only). ETHERNET(0, slot, 14, endpoint, parameter) prints a parameter of an Ethernet endpoint (0 until
        // it is set), ETHERNET(1, slot, 14, endpoint, parameter, value) sets it.
        private void Ethernet(Scanner s, StringBuilder output, bool parseOnly)
        {
            s.Expect('(');
            var args = new List<int> { s.ReadInteger() };
            while (s.Accept(','))
                args.Add(s.ReadInteger());
            s.Expect(')');
            s.ExpectEnd();
            if (args.Count < 3)
                throw ControllerError.OutOfRange();
            if (args[2] != 14)
            {
                EthernetSetting(args, output, parseOnly);
                return;
            }
            bool write = args[0] == 1;
            if ((args[0] != 0 && !write) || args.Count != (write ? 6 : 5))
                throw ControllerError.OutOfRange();
            string key = string.Join(",", args.Skip(1).Take(4));
            if (parseOnly)
                return;
            int value;
            if (write)
                memory.EthernetEndpoints[key] = args[5];
            else
                output.Append(memory.EthernetEndpoints.TryGetValue(key, out value) ? value : 0).Append("\r\n");
        }

        private void EthernetSetting(List<int> args, StringBuilder output, bool parseOnly)
        {
            string key = args[1] + "," + args[2];
            string text;
            if (!memory.EthernetSettings.TryGetValue(key, out text) || args[0] < 0 || args[0] > 2)
                throw ControllerError.OutOfRange();
            if (args[0] == 0)
            {
                if (args.Count != 3)
                    throw ControllerError.OutOfRange();
                if (!parseOnly)
                    output.Append(text).Append("\r\n");
                return;
            }
            var values = args.Skip(3).ToList();
            switch (args[2])
            {
                case 0:     // the IP address, the mask, the gateway
                case 2:
                case 8:
                    if (values.Count != 4 || values.Any(v => v < 0 || v > 255))
                        throw ControllerError.OutOfRange();
                    text = string.Join(".", values);
                    break;
                case 3:     // the MAC address
                    if (values.Count != 6 || values.Any(v => v < 0 || v > 255))
                        throw ControllerError.OutOfRange();
                    text = string.Join(":", values.Select(v => v.ToString("X2")));
                    break;
                case 6:     // the interface's firmware version
                    throw ControllerError.ReadOnly();
                default:
                    if (values.Count != 1)
                        throw ControllerError.OutOfRange();
                    text = values[0].ToString(CultureInfo.InvariantCulture);
                    break;
            }
            if (!parseOnly)
                memory.EthernetSettings[key] = text;
        }

        // TOKENTABLE prints the token table, between a [TOKENTABLE] and an [EOT] line: the modifiers (M), the system
        // variables (V, their modifier and "w" when they can be set) and the commands and functions (C) this controller
        // knows, numbered in that order.
        private void TokenTable(Scanner s, StringBuilder output, bool parseOnly)
        {
            s.ExpectEnd();
            if (parseOnly)
                return;
            var modifiers = new[]
            {
                new { Name = "AXIS", Last = ControllerMemory.AxisCount - 1, Set = 1 },
                new { Name = "PROC", Last = ControllerMemory.ProcessCount - 1, Set = 2 },
                new { Name = "SLOT", Last = ControllerMemory.SlotCount - 2, Set = 4 },
            };
            int id = 0;
            output.Append("[TOKENTABLE]\r\n");
            foreach (var m in modifiers)
                output.AppendFormat("M{0}{1},0,{2},{3}\r\n", ++id, m.Name, m.Last, m.Set);
            foreach (var v in memory.SystemVariables)
            {
                int set = modifiers.Where(m => m.Name == v.Modifier).Select(m => m.Set).FirstOrDefault();
                output.AppendFormat("V{0}{1},{2}<{3}>\r\n", ++id, v.Name, set, v.ReadOnly ? "e" : "we");
            }
            foreach (string c in commands.Concat(RobotCommands.Names))
                output.AppendFormat("C{0}{1},0,0,0,0,0,0<c>\r\n", ++id, c);
            foreach (string f in functions)
                output.AppendFormat("C{0}{1},0,0,0,0,0,0<f>\r\n", ++id, f);
            output.Append("[EOT]\r\n");
        }

        // IOMAP prints the I/O map: the digital outputs, which the controller keeps in memory and which drive no
        // hardware, are one virtual bank; it has no digital inputs; its analogue inputs and, numbered after them, its
        // analogue outputs are one built-in bank each.
        private void IoMap(Scanner s, StringBuilder output, bool parseOnly)
        {
            s.ExpectEnd();
            if (parseOnly)
                return;
            output.Append("Digital Input map :\r\n");
            output.Append("Digital Output map :\r\n");
            output.AppendFormat("0-{0} : Virtual\r\n", ControllerMemory.OutputCount - 1);
            output.Append("Analogue Input map :\r\n");
            output.AppendFormat("0-{0} : Built-in Inputs [{1}-bit, bipolar, 10V]\r\n", ControllerMemory.AnalogueInputCount - 1, ControllerMemory.AnalogueBits);
            output.Append("Analogue Output map :\r\n");
            output.AppendFormat("{0}-{1} : Built-in Outputs [{2}-bit, bipolar, 10V]\r\n", ControllerMemory.AnalogueInputCount,
                ControllerMemory.AnalogueInputCount + ControllerMemory.AnalogueOutputCount - 1, ControllerMemory.AnalogueBits);
        }

        // FILE "DIR" | "DEL" "f" | "TYPE" "f" | "CRC16" "f" | "PWD" on the memory card.
        private void File(Scanner s, StringBuilder output, bool parseOnly)
        {
            string action = s.ReadString().ToUpperInvariant();
            string file = s.AtEnd ? null : s.ReadString();
            s.ExpectEnd();
            byte[] data = null;
            if (file != null && action != "DIR" && !memory.Files.TryGetValue(file, out data))
                throw ControllerError.FileNotFound();
            if (parseOnly)
                return;
            switch (action)
            {
                case "DIR":
                    output.Append(string.Join("\r\n", memory.Files.Select(f => string.Format("{0} {1}", f.Key, f.Value.Length))));
                    break;
                case "PWD":
                    output.Append("/");
                    break;
                case "DEL":
                    memory.Files.Remove(Required(file));
                    break;
                case "TYPE":
                    Required(file);
                    output.Append(Crc16.Encoding.GetString(data));
                    break;
                case "CRC16":
                    Required(file);
                    output.Append(Crc16.OfBytes(data));
                    break;
                default:
                    throw ControllerError.NotRecognised();
            }
        }

        private static string Required(string file)
        {
            if (file == null)
                throw ControllerError.QuotesExpected();
            return file;
        }
    }
}
