// Stands in for the motion controller (a device): what it keeps about running programs and its own settings beside
// its memory - the process table (which program runs on which process, running or paused, at which line), the
// breakpoints per program and line, each program's autorun process and the line it starts from when next run, the
// lock code, its clock (an offset from this machine's clock), the protected TABLE ranges, and the HMI panels connected
// to its HMI port with what they reported (their status, the last error). It runs no program's lines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MC400SimulatorLib
{
    internal sealed class ControllerProcess
    {
        public const int Running = 1;   // the status numbers PROCESS reports
        public const int Paused = 3;

        public int Number;
        public string Program;
        public int Status = Running;
        public int Line;                // the line it is at, counted from 0 as the line edits count them
    }

    internal sealed class RunState
    {
        public readonly SortedDictionary<int, ControllerProcess> Processes = new SortedDictionary<int, ControllerProcess>();
        public readonly Dictionary<string, SortedSet<int>> Breakpoints = new Dictionary<string, SortedSet<int>>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, int> Autorun = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);   // -1: any free process
        public readonly Dictionary<string, int> StartLines = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public int? LockCode;           // null while unlocked
        public TimeSpan ClockOffset;    // the controller's clock less this machine's
        public readonly BitArray ProtectedTable = new BitArray(ControllerMemory.TableSize);

        public readonly List<HmiServer> Panels = new List<HmiServer>();
        public short LastPanelSession;
        public readonly object[] PanelError = { 0.0, string.Empty, string.Empty, 0 };   // number, text, program, process
        public readonly Dictionary<int, object[]> PanelStatus = new Dictionary<int, object[]>();  // status: { int, text }

        public DateTime Now => DateTime.Now + ClockOffset;
    }
}
