// Stands in for the motion controller (a device): one connection to the port of its IEC 61131-3 runtime, through
// which the IEC workbench's runtime monitor (stubs/DBSrv MW) reads and forces the variables of the running
// application. The protocol is this build's own, one line a request: "GET path" is answered "=value" or "?" (a
// variable the runtime does not hold), "SET path value" is answered "=" once the value is kept. The runtime runs no
// IEC program here: a variable holds what was last set into it.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MC400SimulatorLib
{
    internal sealed class IecRuntimeSession
    {
        private readonly Socket socket;
        private readonly Dictionary<string, string> variables;
        private readonly Thread thread;

        public IecRuntimeSession(Socket socket, Dictionary<string, string> variables)
        {
            this.socket = socket;
            this.variables = variables;
            thread = new Thread(Run) { IsBackground = true, Name = "Controller IEC runtime" };
        }

        public event EventHandler Closed;

        public void Start()
        {
            thread.Start();
        }

        public void Close()
        {
            try { socket.Close(); } catch (Exception) { }
        }

        private void Run()
        {
            try
            {
                string request;
                while ((request = ReadLine()) != null)
                    socket.Send(Encoding.UTF8.GetBytes(Answer(request) + "\n"));
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                Close();
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        private string Answer(string request)
        {
            string[] fields = request.Split(new[] { ' ' }, 3);
            lock (variables)
            {
                string value;
                if (fields.Length == 2 && fields[0] == "GET")
                    return variables.TryGetValue(fields[1], out value) ? "=" + value : "?";
                if (fields.Length == 3 && fields[0] == "SET")
                {
                    variables[fields[1]] = fields[2];
                    return "=";
                }
            }
            return "?";
        }

        private string ReadLine()
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (socket.Receive(one) == 1)
            {
                if (one[0] == '\n')
                    return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
                bytes.Add(one[0]);
            }
            return null;
        }
    }
}
