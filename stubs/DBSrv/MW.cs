// Stand-in for the runtime monitor of the IEC engine (the MW entry points through which the
// debugger talks to the IEC runtime of a controller). Connect opens a connection to the runtime's port
// at the controller's address (the controller stand-in serves it, see its IecRuntimeSession, in a line
// protocol of this build's own) and declares to it the variables of the application built in the
// project folder (Cmp's application file); the variables of the running application are read and forced through
// it. It keeps the breakpoints it is told, per client and application, and answers the location of a
// breakpoint from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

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
        private static readonly Dictionary<uint, TcpClient> s_runtimes = new Dictionary<uint, TcpClient>();
        private static uint s_nextClient = 1;

        /// <summary>
        /// Locks the shared string buffer (the same buffer as the project database's).
        /// </summary>
        public static IDisposable LockStringValueBuffer()
        {
            return DBSrv.LockStringValueBuffer();
        }

        /// <summary>
        /// Connects to the IEC runtime of the controller at the address and port; the result is
        /// the client handle, zero when no runtime answers.
        /// </summary>
        public static uint Connect(string address, uint port, string projectPath)
        {
            var runtime = new TcpClient();
            try
            {
                // a runtime answers at once; an address where nothing answers is not waited for long
                if (!runtime.ConnectAsync(address, (int)port).Wait(2000))
                    throw new TimeoutException();
            }
            catch (Exception e) when (e is AggregateException || e is TimeoutException || e is SocketException || e is ArgumentException)
            {
                runtime.Close();
                return 0;
            }
            uint client;
            lock (s_sync)
            {
                s_runtimes[client = s_nextClient++] = runtime;
            }
            DeclareApplication(client, projectPath);
            return client;
        }

        /// <summary>
        /// Tells the runtime the variables that the application built in the project folder
        /// declares, with their initial values (a variable the runtime already holds keeps its
        /// value).
        /// </summary>
        private static void DeclareApplication(uint client, string projectPath)
        {
            string application = Path.Combine(projectPath ?? string.Empty, Cmp.ApplicationFile);
            if (!File.Exists(application))
                return;
            foreach (string line in File.ReadAllLines(application))
            {
                if (line.StartsWith(Cmp.ApplicationVariable + " ", StringComparison.Ordinal))
                    Ask(client, "DECL " + line.Substring(Cmp.ApplicationVariable.Length + 1));
            }
        }

        public static uint Disconnect(uint client)
        {
            lock (s_sync)
            {
                foreach (var key in s_breakpoints.Keys.Where(k => k.Item1 == client).ToList())
                    s_breakpoints.Remove(key);
                TcpClient runtime;
                if (s_runtimes.TryGetValue(client, out runtime))
                {
                    runtime.Close();
                    s_runtimes.Remove(client);
                }
            }
            return 0;
        }

        /// <summary>
        /// The value of a variable of the running application (its path, "group/name" for a
        /// variable of a group); null when the runtime holds no such variable or does not answer.
        /// </summary>
        public static string GetVariableValue(uint client, string path)
        {
            string answer = Ask(client, "GET " + path);
            return answer != null && answer.StartsWith("=") ? answer.Substring(1) : null;
        }

        /// <summary>
        /// Forces a variable of the running application to the value; zero when done.
        /// </summary>
        public static uint SetVariableValue(uint client, string path, string value)
        {
            return Ask(client, "SET " + path + " " + value) == "=" ? 0u : 1u;
        }

        private static string Ask(uint client, string request)
        {
            lock (s_sync)
            {
                TcpClient runtime;
                if (!s_runtimes.TryGetValue(client, out runtime))
                    return null;
                try
                {
                    NetworkStream stream = runtime.GetStream();
                    byte[] line = Encoding.UTF8.GetBytes(request + "\n");
                    stream.Write(line, 0, line.Length);
                    var answer = new List<byte>();
                    int b;
                    while ((b = stream.ReadByte()) >= 0 && b != '\n')
                        answer.Add((byte)b);
                    return b < 0 ? null : Encoding.UTF8.GetString(answer.ToArray());
                }
                catch (IOException)
                {
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
            }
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
