/*
 * Collects SETCOM(...) calls from startup program lines, keeping each as its trimmed
 * comma-separated argument array in Calls, and writes them back as SETCOM lines under port
 * comments. LoadFromProgramCode either rebuilds Calls or merges new calls in by port, which is
 * argument index 4. DumpCalls, HasContentForPort and RemoveContentFor all read that same index
 * through GetPortnameFromCall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.StartupProgram.Generators;

namespace Jalvador.SharedLibrary.StartupProgram
{
    public class SerialSettingsDump
    {
        public const string BeginTag = "Serial port section";
        /// <summary>
        /// Captures the text between "SETCOM(" and the first ')' after it, case-insensitively, so
        /// "SETCOM(1, 2, 3, 4, 1)" gives "1, 2, 3, 4, 1".
        /// </summary>
        private static Regex s_CommandParser = new Regex(@"^\s*SETCOM\s*\((.*?)\)\s*['$]?", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        public List<string[]> Calls = new List<string[]>();
        public SerialSettingsDump(IEnumerable<string> lines)
        {
            LoadFromProgramCode(lines, false);
        }
        public void LoadFromProgramCode(IEnumerable<string> lines, bool merge)
        {
            // Without merge, newCalls is Calls itself, so clearing and adding below rebuild Calls
            // in place; with merge the new calls are gathered apart and folded in afterwards.
            var newCalls = Calls;
            if (merge)
            {
                newCalls = new List<string[]>();
            }
            else
            {
                newCalls.Clear();
            }
            if (lines != null)
            {
                foreach (var line in lines)
                {
                    var paramList = GetParamListFromCommand(line);
                    if (paramList != null && CheckParamListOK(paramList))
                    {
                        newCalls.Add(paramList);
                    }
                }
                if (merge)
                {
                    foreach (var newcall in newCalls)
                    {
                        bool overwritten = false;
                        // A stored call with the same port number is replaced whole by the new
                        // array. The loop does not stop at the first match, so every stored call
                        // on that port is replaced; a new call with no port match is appended.
                        for (int cx = Calls.Count, cp = 0; cp < cx; cp++)
                        {
                            var call = Calls[cp];
                            if (call.Length >= 4 && newcall.Length >= 4)
                            {
                                int port;
                                int port1;
                                if (int.TryParse(call[4], out port) && int.TryParse(newcall[4], out port1) && port1 == port)
                                {
                                    Calls[cp] = newcall;
                                    overwritten = true;
                                }
                            }
                        }
                        if (!overwritten)
                        {
                            Calls.Add(newcall);
                        }
                    }
                }
            }
        }
        public static bool CheckParamListOK(string[] paramList)
        {
            // A valid call has at least five arguments, and every one of them must parse as an
            // int.
            if (paramList == null || paramList.Length < 5)
            {
                return false;
            }
            var allNumeric = true;
            for (int i = 0, num = paramList.Length; i < num; i++)
            {
                int i32;
                if (!int.TryParse(paramList[i], out i32))
                {
                    allNumeric = false;
                    break;
                }
            }
            return allNumeric;
        }
        public static string[] GetParamListFromCommand(string command)
        {
            var match = s_CommandParser.Match(command);
            if (!match.Success)
            {
                return null;
            }
            // Returns null when the line is not a SETCOM command.
            return GetParamList(match.Groups[1].Value, false);
        }
        public static string[] GetParamList(string list, bool addExtraElement)
        {
            var ss = list.Split(',');
            for (int i = 0; i < ss.Length; i++)
            {
                ss[i] = ss[i].Trim();
            }
            // Appends an empty trailing slot after the parsed arguments.
            if (addExtraElement)
            {
                Array.Resize(ref ss, ss.Length + 1);
                ss[ss.Length - 1] = string.Empty;
            }
            return ss;
        }
        private void BuildParamList(string[] parameters, StringBuilder output)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i > 0)
                {
                    output.Append(',');
                }
                output.Append(parameters[i]);
            }
        }
        /// <summary>
        /// Rebuilds the command without spaces, e.g. {"1","2","3","4","1"} gives
        /// "SETCOM(1,2,3,4,1)".
        /// </summary>
        private void BuildCommand(string[] p, StringBuilder sb)
        {
            sb.Clear();
            sb.Append("SETCOM(");
            BuildParamList(p, sb);
            sb.Append(')');
        }
        public void DumpCalls(DumpHelper.StoreLineHandler storeHandler)
        {
            if (Calls.Count == 0)
            {
                return;
            }
            var sb = new StringBuilder(128);
            var calls = Calls.ToArray();
            // Each call with a port argument is written in stored order, under a "' Port n"
            // comment that uses argument 4 as stored.
            for (int i = 0; i < calls.Length; i++)
            {
                var call = calls[i];
                var portname = GetPortnameFromCall(call);
                if (portname != null)
                {
                    storeHandler("' Port " + portname);
                    BuildCommand(call, sb);
                    storeHandler(sb.ToString());
                    calls[i] = null;
                }
            }
        }
        private string GetPortnameFromCall(string[] call)
        {
            // The port is argument index 4, so calls with fewer than five arguments have none.
            if (call == null || call.Length <= 4)
            {
                return null;
            }
            return call[4];
        }
        public bool HasContent { get { return Calls.Count > 0; } }
        public bool HasContentForPort(int port)
        {
            return HasContent && Calls.Any(c => MatchPortNumber(c, port));
        }
        private bool MatchPortNumber(string[] call, int port)
        {
            var portname = GetPortnameFromCall(call);
            int port2;
            // Matches only when argument 4 parses as an int equal to port, so "01" matches port 1.
            return (portname != null && int.TryParse(portname, out port2) && port == port2);
        }
        public void RemoveContentFor(int port)
        {
            if (!HasContent)
            {
                return;
            }
            // Removes every stored call on that port.
            Calls.RemoveAll(c => MatchPortNumber(c, port));
        }
    }
}
