// Stands in for the motion controller (a device): one connection to the port of its IEC 61131-3 runtime, through
// which the IEC workbench's runtime monitor (stubs/DBSrv MW) reads and forces the variables of the running
// application. The protocol is this build's own, one line a request: "GET path" is answered "=value" or "?" (a
// variable the runtime does not hold), "SET path value" is answered "=" once the value is kept, "DECL path value"
// declares a variable of the running application with its initial value (one it holds already keeps its value) and
// is answered "=". The runtime runs no IEC program here: a declared variable holds its initial value until a value
// is set into it.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace MC400SimulatorLib
{
    internal static class IecRuntimeSession
    {
        /// <summary>Answers the requests of one connection until it closes.</summary>
        public static void Serve(Socket socket, Dictionary<string, string> variables)
        {
            try
            {
                string request;
                while ((request = ReadLine(socket)) != null)
                    socket.Send(Encoding.UTF8.GetBytes(Answer(request, variables) + "\n"));
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static string Answer(string request, Dictionary<string, string> variables)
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
                if (fields.Length == 3 && fields[0] == "DECL")
                {
                    if (!variables.ContainsKey(fields[1]))
                        variables[fields[1]] = fields[2];
                    return "=";
                }
            }
            return "?";
        }

        private static string ReadLine(Socket socket)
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
