// Stand-in for the runtime monitor of the IEC engine (the MW entry points through which the
// debugger talks to the IEC runtime of a controller), which this build cannot have, nor a runtime
// to talk to. It keeps the breakpoints it is told, per client and application, and answers the
// location of a breakpoint from them; Connect finds no runtime and gives no client.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class MW
    {
        private sealed class BreakpointRecord
        {
            public uint Id;
            public string Location;
        }

        private static readonly object s_sync = new object();
        private static readonly Dictionary<Tuple<uint, uint>, List<BreakpointRecord>> s_breakpoints = new Dictionary<Tuple<uint, uint>, List<BreakpointRecord>>();
        private static uint s_nextBreakpoint = 1;

        /// <summary>
        /// Locks the shared string buffer (the same buffer as the project database's).
        /// </summary>
        public static IDisposable LockStringValueBuffer()
        {
            return DBSrv.LockStringValueBuffer();
        }

        /// <summary>
        /// Connects to the IEC runtime of the controller at the address; the result is the client
        /// handle, zero when no runtime answers (always here).
        /// </summary>
        public static uint Connect(string address, uint port, string projectPath)
        {
            return 0;
        }

        public static uint Disconnect(uint client)
        {
            lock (s_sync)
            {
                foreach (var key in s_breakpoints.Keys.Where(k => k.Item1 == client).ToList())
                    s_breakpoints.Remove(key);
            }
            return 0;
        }

        /// <summary>
        /// Sets (enable 1) or clears (enable 0) the breakpoint at a line of a program (an SFC
        /// child given by sfcLocation, a line counted from a ladder network header when flags is
        /// "H"). Zero when done.
        /// </summary>
        public static uint SetBreakpoint(uint client, uint application, uint enable, string program, string sfcLocation, string flags, ref uint pos, ref uint line)
        {
            if (string.IsNullOrEmpty(program))
                return 1;
            string location = string.Format("{0}{1}({2},{3}){4}", program,
                                            string.IsNullOrEmpty(sfcLocation) ? string.Empty : ":" + sfcLocation, line, pos, flags ?? string.Empty);
            lock (s_sync)
            {
                var key = Tuple.Create(client, application);
                List<BreakpointRecord> list;
                if (!s_breakpoints.TryGetValue(key, out list))
                    s_breakpoints[key] = list = new List<BreakpointRecord>();
                BreakpointRecord known = list.FirstOrDefault(b => b.Location == location);
                if (enable != 0 && known == null)
                    list.Add(new BreakpointRecord { Id = s_nextBreakpoint++, Location = location });
                else if (enable == 0 && known != null)
                    list.Remove(known);
            }
            return 0;
        }

        /// <summary>
        /// The location text of a breakpoint set in the application; IntPtr.Zero for an unknown
        /// ID.
        /// </summary>
        public static IntPtr GetIDStringValue(uint client, uint application, uint id)
        {
            lock (s_sync)
            {
                List<BreakpointRecord> list;
                BreakpointRecord b = s_breakpoints.TryGetValue(Tuple.Create(client, application), out list) ? list.FirstOrDefault(r => r.Id == id) : null;
                return b == null ? IntPtr.Zero : DBSrv.ToBuffer(b.Location);
            }
        }
    }
}
