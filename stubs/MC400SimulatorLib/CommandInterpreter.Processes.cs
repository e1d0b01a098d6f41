// Stands in for the motion controller (a device): the commands that run, step and inspect programs and the
// controller's own settings, against its run state (RunState.cs). A process "runs" a program without executing
// its lines: RUN fills a process (the first free one when none is given; the program counts as compiled), STOP and
// HALT free it, STEPLINE/STEPINTO move it on a line (paused; it ends past the last line, and a program not running
// starts paused at its first line; no subroutine is entered), TRON pauses it and TROFF lets it run on, SETLINE sets
// its line or the line the program starts from when next run, RS cancels the moves of every axis. A program run
// where a breakpoint is set stops there at once (paused). Each change of a process is told of on channel 9 as
// "%[Process n:Program NAME:Line l] - Running|Paused|Released|Breakpoint" (the line counted from 1; Released: it
// runs on after a pause) and an end as "(31) - Program aborted by another process". PROCESS lists the
// processes ("process,status,program,line" with channel mode on, else a table of words); RUNTYPE sets a program's
// autorun process (DIR reports it) and AUTORUN starts those programs; BREAK_ADD/DELETE/LIST/RESET keep breakpoints
// per program and line; LOCK, UNLOCK keep the lock code; DATUM(0) clears the axes' errors (it keeps none; the homing
// modes are not run); EX resets the controller (the processes stop, the autorun programs start, the connection it
// came on closes); TABLE_PROTECT keeps the protected TABLE ranges (each change told of on channel 9);
// DATE=dd:mm:yy and TIME=hh:mm:ss set its clock, DATE(0..2) and TIME read it; HMI_SERVER reads and signals the
// panels on its HMI port (HmiServer.Panels.cs).
// Lines are counted from 0, as the line edits count them.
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
        // errors whose numbers are this build's own
        private static ControllerError ProcessInUse() { return new ControllerError(170, "Process in use"); }
        private static ControllerError ProcessNotRunning() { return new ControllerError(171, "Process not running"); }
        private static ControllerError ControllerLocked() { return new ControllerError(172, "Controller locked"); }
        private static ControllerError InvalidLockCode() { return new ControllerError(173, "Invalid lock code"); }

        private RunState State => memory.RunState;

        private bool RunStateCommand(string word, Scanner s, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            int process;
            ControllerProgram program;
            switch (word)
            {
                case "RUN":
                    program = ProgramAndProcess(s, out process);
                    if (!parseOnly)
                        Start(program, process, ControllerProcess.Running);
                    return true;
                case "STOP":
                    program = ProgramAndProcess(s, out process);
                    if (!parseOnly)
                        End(ProcessesOf(program, process));
                    return true;
                case "STEPLINE":
                case "STEPINTO":
                    program = ProgramAndProcess(s, out process);
                    if (!parseOnly)
                        Step(program, process);
                    return true;
                case "TRON":
                case "TROFF":
                    program = ProgramAndProcess(s, out process);
                    if (!parseOnly)
                        foreach (var p in ProcessesOf(program, process))
                        {
                            p.Status = word == "TRON" ? ControllerProcess.Paused : ControllerProcess.Running;
                            Notice(p, word == "TRON" ? "- Paused" : "- Released");
                        }
                    return true;
                case "SETLINE": SetLine(s, parseOnly); return true;
                case "RS": RapidStop(s, parseOnly); return true;
                case "PROCESS": ProcessList(s, session, output, parseOnly); return true;
                case "RUNTYPE": RunType(s, parseOnly); return true;
                case "AUTORUN":
                    s.ExpectEnd();
                    if (!parseOnly)
                        RunAutorun();
                    return true;
                case "BREAK_ADD":
                case "BREAK_DELETE":
                case "BREAK_LIST":
                case "BREAK_RESET":
                    Breakpoints(word, s, output, parseOnly);
                    return true;
                case "LOCK":
                case "UNLOCK":
                    Lock(word == "LOCK", s, output, parseOnly);
                    return true;
                case "DATUM":
                    if (s.ReadIndex() != 0)
                        throw ControllerError.OutOfRange();
                    s.ExpectEnd();
                    return true;
                case "EX":
                    s.ExpectEnd();
                    if (!parseOnly)
                    {
                        End(State.Processes.Values);
                        RunAutorun();
                        session?.AfterReply(session.Close);
                    }
                    return true;
                case "TABLE_PROTECT": TableProtect(s, output, parseOnly); return true;
                case "HMI_SERVER": HmiServerCommand(s, output, parseOnly); return true;
            }
            return false;
        }

        #region processes

        private ControllerProgram FindProgram(string name)
        {
            var program = name == null ? null : memory.FindProgram(name);
            if (program == null)
                throw name == null ? ControllerError.NoProgramSelected() : ControllerError.ProgramNotFound();
            return program;
        }

        private static int ProcessNumber(int process)
        {
            if (process < -1 || process >= ControllerMemory.ProcessCount)
                throw ControllerError.OutOfRange();
            return process;
        }

        // ["NAME"[, process[, interrupt slot]]]: the program (the selected one when none is named) and the process
        // given, else -1
        private ControllerProgram ProgramAndProcess(Scanner s, out int process)
        {
            string name = s.AtEnd ? memory.SelectedProgram : ProgramName(s);
            process = -1;
            if (s.Accept(','))
            {
                process = ProcessNumber(s.ReadInteger());
                if (s.Accept(',') && ProcessNumber(s.ReadInteger()) < 0)
                    throw ControllerError.OutOfRange();
            }
            s.ExpectEnd();
            return FindProgram(name);
        }

        // the processes running the program: on the process given, or all of them for -1
        private IEnumerable<ControllerProcess> ProcessesOf(ControllerProgram program, int process)
        {
            return State.Processes.Values.Where(p => string.Equals(p.Program, program.Name, StringComparison.OrdinalIgnoreCase) && (process < 0 || p.Number == process));
        }

        // starts the program on the process (the first free one for -1) at the line SETLINE gave it, else its first;
        // running, it stops at a breakpoint on that line
        private void Start(ControllerProgram program, int process, int status)
        {
            if (process < 0)
                process = Enumerable.Range(0, ControllerMemory.ProcessCount).Where(n => !State.Processes.ContainsKey(n)).DefaultIfEmpty(-1).First();
            if (process < 0 || State.Processes.ContainsKey(process))
                throw ProcessInUse();
            int line;
            if (State.StartLines.TryGetValue(program.Name, out line))
                State.StartLines.Remove(program.Name);
            if (!program.Compiled)
                Compile(program);
            var started = State.Processes[process] = new ControllerProcess { Number = process, Program = program.Name, Status = status, Line = line };
            Notice(started, status == ControllerProcess.Paused ? "- Paused" : "- Running");
            SortedSet<int> breakpoints;
            if (status == ControllerProcess.Running && State.Breakpoints.TryGetValue(program.Name, out breakpoints) && breakpoints.Contains(line))
            {
                started.Status = ControllerProcess.Paused;
                Notice(started, "- Breakpoint");
                Notice(started, "- Paused");
            }
        }

        private void Step(ControllerProgram program, int process)
        {
            var running = ProcessesOf(program, process).ToList();
            if (running.Count == 0)
                Start(program, process, ControllerProcess.Paused);
            foreach (var p in running)
            {
                p.Status = ControllerProcess.Paused;
                if (++p.Line >= program.Lines.Count)
                    End(new[] { p });
                else
                    Notice(p, "- Paused");
            }
        }

        // the processes end: each is freed and told of as aborted by another process (error 31), the end on which
        // 049 takes a process out of its list at once and shows no error
        private void End(IEnumerable<ControllerProcess> processes)
        {
            foreach (var p in processes.ToList())
            {
                State.Processes.Remove(p.Number);
                Notice(p, "(31) - Program aborted by another process");
            }
        }

        // "%[Process n:Program NAME:Line l] message" on channel 9 of the connections in channel mode
        private void Notice(ControllerProcess p, string message)
        {
            memory.Firmware.WriteLine(9, string.Format("%[Process {0}:Program {1}:Line {2}] {3}", p.Number, p.Program, p.Line + 1, message));
        }

        // SETLINE process, line: the process goes on from the line; SETLINE "NAME", line: the program starts there
        private void SetLine(Scanner s, bool parseOnly)
        {
            ControllerProgram program;
            ControllerProcess process = null;
            if (s.Peek() == '"')
                program = FindProgram(ProgramName(s));
            else
            {
                if (!State.Processes.TryGetValue(s.ReadInteger(), out process))
                    throw ProcessNotRunning();
                program = memory.FindProgram(process.Program);
            }
            s.Expect(',');
            int line = s.ReadInteger();
            s.ExpectEnd();
            if (program == null || line < 0 || line >= program.Lines.Count)
                throw ControllerError.InvalidLineNumber();
            if (parseOnly)
                return;
            if (process != null)
            {
                process.Line = line;
                // told of as a step is, at the new line
                if (process.Status == ControllerProcess.Paused)
                    Notice(process, "- Paused");
            }
            else
                State.StartLines[program.Name] = line;
        }

        // RS[(mode)], modes 0 to 4: the moves of every axis end
        private void RapidStop(Scanner s, bool parseOnly)
        {
            int mode = s.Peek() == '(' ? s.ReadIndex() : 0;
            s.ExpectEnd();
            if (mode < 0 || mode > 4)
                throw ControllerError.OutOfRange();
            if (!parseOnly)
                for (int axis = 0; axis < ControllerMemory.AxisCount; axis++)
                    SetMtype(axis, MtypeIdle);
        }

        private void ProcessList(Scanner s, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            s.ExpectEnd();
            if (parseOnly)
                return;
            bool channelMode = session != null && session.ChannelMode;
            output.Append(string.Join("\r\n", State.Processes.Values.Select(p => channelMode
                ? string.Format("{0},{1},{2},{3}", p.Number, p.Status, p.Program, p.Line)
                : string.Format("{0,3} BASIC {1} {2} {3} -1 00:00:00 0", p.Number, p.Status == ControllerProcess.Paused ? "Paused" : "Run", p.Program, p.Line))));
        }

        // RUNTYPE "NAME", 1[, process]: the program runs at power up (on any free process when none is given);
        // RUNTYPE "NAME", 0[, process]: it does not
        private void RunType(Scanner s, bool parseOnly)
        {
            var program = FindProgram(ProgramName(s));
            s.Expect(',');
            bool autorun = s.ReadInteger() != 0;
            int process = s.Accept(',') ? ProcessNumber(s.ReadInteger()) : -1;
            s.ExpectEnd();
            if (parseOnly)
                return;
            if (autorun)
                State.Autorun[program.Name] = process;
            else
                State.Autorun.Remove(program.Name);
        }

        // the autorun process DIR reports for a program: -1 for none or any
        private int AutorunProcess(ControllerProgram program)
        {
            int process;
            return State.Autorun.TryGetValue(program.Name, out process) ? process : -1;
        }

        private bool IsAutorun(ControllerProgram program)
        {
            return State.Autorun.ContainsKey(program.Name);
        }

        // starts the programs set to run at power up, first those given a process
        private void RunAutorun()
        {
            foreach (var program in memory.Programs.Where(p => IsAutorun(p)).OrderBy(p => AutorunProcess(p) < 0).ToList())
                Start(program, AutorunProcess(program), ControllerProcess.Running);
        }

        #endregion

        #region breakpoints

        // BREAK_ADD "NAME", line prints the line it set; BREAK_DELETE ["NAME",] line (the selected program's when none
        // is named); BREAK_LIST ["NAME"] lists them as "Program: NAME" lines, each followed by its "Line n: text"
        // lines; BREAK_RESET ["NAME"] clears them (every program's when none is named)
        private void Breakpoints(string word, Scanner s, StringBuilder output, bool parseOnly)
        {
            ControllerProgram program = null;
            int line = -1;
            if (word == "BREAK_DELETE" && s.Peek() != '"')
                program = FindProgram(memory.SelectedProgram);
            else if (!s.AtEnd)
            {
                program = FindProgram(ProgramName(s));
                if (word == "BREAK_ADD" || word == "BREAK_DELETE")
                    s.Expect(',');
            }
            if (word == "BREAK_ADD" || word == "BREAK_DELETE")
            {
                line = s.ReadInteger();
                if (program == null || line < 0 || line >= program.Lines.Count)
                    throw ControllerError.InvalidLineNumber();
            }
            s.ExpectEnd();
            if (parseOnly)
                return;
            SortedSet<int> lines;
            switch (word)
            {
                case "BREAK_ADD":
                    if (!State.Breakpoints.TryGetValue(program.Name, out lines))
                        State.Breakpoints[program.Name] = lines = new SortedSet<int>();
                    lines.Add(line);
                    output.Append(line);
                    break;
                case "BREAK_DELETE":
                    if (State.Breakpoints.TryGetValue(program.Name, out lines))
                        lines.Remove(line);
                    break;
                case "BREAK_LIST":
                    var list = new List<string>();
                    foreach (var p in memory.Programs.Where(p => program == null || p == program))
                    {
                        if (!State.Breakpoints.TryGetValue(p.Name, out lines) || lines.Count == 0)
                            continue;
                        list.Add("Program: " + p.Name);
                        list.AddRange(lines.Select(n => string.Format("Line {0}: {1}", n, n < p.Lines.Count ? p.Lines[n] : string.Empty)));
                    }
                    output.Append(string.Join("\r\n", list));
                    break;
                default:
                    if (program == null)
                        State.Breakpoints.Clear();
                    else
                        State.Breakpoints.Remove(program.Name);
                    break;
            }
        }

        #endregion

        #region settings

        // LOCK prints 1 while the controller is locked, else 0; LOCK(code) locks it, UNLOCK(code) unlocks it with the
        // code it was locked with
        private void Lock(bool lockIt, Scanner s, StringBuilder output, bool parseOnly)
        {
            bool query = lockIt && s.AtEnd;
            int code = query ? 0 : s.ReadIndex();
            s.ExpectEnd();
            if (query)
                output.Append(parseOnly ? string.Empty : State.LockCode.HasValue ? "1" : "0");
            else if (lockIt && State.LockCode.HasValue)
                throw ControllerLocked();
            else if (!lockIt && State.LockCode.HasValue && State.LockCode != code)
                throw InvalidLockCode();
            else if (!parseOnly)
                State.LockCode = lockIt ? code : (int?)null;
        }

        private static readonly Regex clockSetting = new Regex(@"^(DATE|TIME)\s*=\s*(\d{1,2}):(\d{1,2}):(\d{1,2})$", RegexOptions.IgnoreCase);

        // DATE=dd:mm:yy and TIME=hh:mm:ss set the clock; the line is one setting, its ':' separates no statements
        private bool SetClock(string line, bool parseOnly)
        {
            var m = clockSetting.Match(line);
            if (!m.Success)
                return false;
            var n = Enumerable.Range(2, 3).Select(i => int.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
            DateTime now = State.Now, set;
            bool date = string.Equals(m.Groups[1].Value, "DATE", StringComparison.OrdinalIgnoreCase);
            if (date ? n[1] < 1 || n[1] > 12 || n[0] < 1 || n[0] > DateTime.DaysInMonth(2000 + n[2], n[1]) : n[0] > 23 || n[1] > 59 || n[2] > 59)
                throw ControllerError.OutOfRange();
            set = date ? new DateTime(2000 + n[2], n[1], n[0]) + now.TimeOfDay : now.Date + new TimeSpan(n[0], n[1], n[2]);
            if (!parseOnly)
                State.ClockOffset = set - DateTime.Now;
            return true;
        }

        // TABLE_PROTECT lists the protected ranges as "start:end:PROTECTED" lines; TABLE_PROTECT(start, end, 1|0)
        // protects or frees the entries start..end, a change told of on channel 9 as
        // "%[TABLE_PROTECT] PROTECT|UNPROTECT start:end"
        private void TableProtect(Scanner s, StringBuilder output, bool parseOnly)
        {
            if (s.AtEnd)
            {
                var ranges = new List<string>();
                var table = State.ProtectedTable;
                for (int i = 0; i < table.Length; i++)
                {
                    if (!table[i])
                        continue;
                    int start = i;
                    while (i + 1 < table.Length && table[i + 1])
                        i++;
                    ranges.Add(string.Format("{0}:{1}:PROTECTED", start, i));
                }
                if (!parseOnly)
                    output.Append(string.Join("\r\n", ranges));
                return;
            }
            var arguments = Arguments(s);
            s.ExpectEnd();
            if (arguments.Count != 3)
                throw ControllerError.OutOfRange();
            int first = Scanner.TableIndex((int)arguments[0]), last = Scanner.TableIndex((int)arguments[1]);
            if (last < first)
                throw ControllerError.OutOfRange();
            if (parseOnly)
                return;
            bool protect = arguments[2] != 0, changed = false;
            for (int i = first; i <= last; i++)
            {
                changed |= State.ProtectedTable[i] != protect;
                State.ProtectedTable[i] = protect;
            }
            if (changed)
                memory.Firmware.WriteLine(9, string.Format("%[TABLE_PROTECT] {0} {1}:{2}", protect ? "PROTECT" : "UNPROTECT", first, last));
        }

        #endregion

        #region functions

        // The functions of the run state that an expression reads: DATE(0..2) (day, month, year), TIME (seconds since
        // midnight), TABLE_PROTECT(index) (1 when protected), HMI_SERVER(1|3, ...).
        internal static bool RunStateFunction(Scanner s, ControllerMemory memory, string word, out object value)
        {
            var state = memory.RunState;
            switch (word)
            {
                case "DATE":
                    int part = s.ReadIndex();
                    if (part < 0 || part > 2)
                        throw ControllerError.OutOfRange();
                    var now = state.Now;
                    value = (double)(part == 0 ? now.Day : part == 1 ? now.Month : now.Year);
                    return true;
                case "TIME":
                    value = Math.Floor(state.Now.TimeOfDay.TotalSeconds);
                    return true;
                case "TABLE_PROTECT":
                    value = state.ProtectedTable[Scanner.TableIndex(s.ReadIndex())] ? 1.0 : 0.0;
                    return true;
                case "HMI_SERVER":
                    value = HmiServerValue(state, HmiServerArguments(s));
                    return true;
            }
            value = null;
            return false;
        }

        private static List<object> HmiServerArguments(Scanner s)
        {
            var arguments = new List<object>();
            s.Expect('(');
            do
                arguments.Add(s.Expression());
            while (s.Accept(','));
            s.Expect(')');
            return arguments;
        }

        // HMI_SERVER(1, n): what a panel last reported as its error (0 number, 1 text, 2 program, 3 process) or, for
        // 4, a line per connected panel; HMI_SERVER(3, status, 0|1): the number (0) or text (1) a panel last reported
        // for the status (0 start-up, 1 current page)
        private static object HmiServerValue(RunState state, List<object> arguments)
        {
            int function = Scanner.ToInteger(arguments[0]), n = arguments.Count > 1 ? Scanner.ToInteger(arguments[1]) : -1;
            object[] status;
            if (function == 1 && arguments.Count == 2 && n >= 0 && n <= 3)
                return state.PanelError[n] is string ? state.PanelError[n] : (object)Convert.ToDouble(state.PanelError[n]);
            if (function == 1 && arguments.Count == 2 && n == 4)
                return string.Join("\r\n", state.Panels.Select(p => p.ClientLine));
            if (function != 3 || arguments.Count != 3)
                throw ControllerError.OutOfRange();
            int kind = Scanner.ToInteger(arguments[2]);
            if (kind != 0 && kind != 1)
                throw ControllerError.OutOfRange();
            if (!state.PanelStatus.TryGetValue(n, out status))
                status = new object[] { 0, string.Empty };
            return kind == 1 ? status[1] : (object)Convert.ToDouble(status[0]);
        }

        // HMI_SERVER(2, event[, file or value[, "address"]]) signals the event to the panels (the one at the address
        // when given); HMI_SERVER(1|3, ...) prints the value
        private void HmiServerCommand(Scanner s, StringBuilder output, bool parseOnly)
        {
            var arguments = HmiServerArguments(s);
            s.ExpectEnd();
            if (Scanner.ToInteger(arguments[0]) != 2)
            {
                object value = HmiServerValue(State, arguments);
                if (!parseOnly)
                    output.Append(value is string ? (string)value : FormatNumber((double)value, 0));
                return;
            }
            if (arguments.Count < 2 || arguments.Count > 4)
                throw ControllerError.OutOfRange();
            int bit = Scanner.ToInteger(arguments[1]);
            string address = arguments.Count > 3 ? arguments[3] as string : null;
            if (!parseOnly)
                foreach (var panel in State.Panels.Where(p => address == null || p.Address.ToString() == address))
                    panel.RaiseEvent(bit, arguments.Count > 2 ? arguments[2] : null);
        }

        #endregion
    }
}
