/*
 * Collects ETHERNET(...) calls from startup program lines, keeping each as its trimmed
 * comma-separated argument array in Calls, and writes them back out as commented ETHERNET lines.
 * LoadFromProgramCode filters lines through GetParamListFromCommand and CheckParamListOK, and
 * either rebuilds Calls or merges the new calls into it. DumpCalls then emits the stored calls
 * through the caller's line handler: non-14 function calls first, then function 14 calls grouped
 * by endpoint. Calls is the state shared between loading and dumping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.StartupProgram.Generators;

namespace Jalvador.SharedLibrary.StartupProgram
{
    public class EthernetSettingsDump
    {
        public const string BeginTag = "Ethernet port section";
        public const string IP_PROTOCOL_CTRL = "IP_PROTOCOL_CTRL";
        /// <summary>
        /// Captures the text between "ETHERNET(" and the first ')' after it, case-insensitively and
        /// after optional leading whitespace, so "  ethernet(1, -1, 7, 1) ' note" yields "1, -1, 7,
        /// 1".
        /// </summary>
        private static Regex s_CommandParser = new Regex(@"^\s*ETHERNET\s*\((.*?)\)\s*['$]?", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// Header comment text by function code, which is argument index 2; DumpCalls writes a bare
        /// "' " line for codes not listed here.
        /// </summary>
        private static KeyValuePair<string, string>[] functionNames = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("7", "Modbus TCP mode"),
            new KeyValuePair<string, string>("10", "Modbus TCP port number"),
        };
        /// <summary>
        /// Endpoint codes found at argument index 3 of function 14 calls; DumpCalls writes the
        /// groups in this order and only for these codes.
        /// </summary>
        private static KeyValuePair<string, string>[] endpointNames = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("0", "Modbus TCP"),
            new KeyValuePair<string, string>("1", "Ethernet IP Assembly Object, Instance 100 (input)"),
            new KeyValuePair<string, string>("2", "Ethernet IP Assembly Object, Instance 101 (output)"),
        };
        public List<string[]> Calls = new List<string[]>();
        public EthernetSettingsDump(IEnumerable<string> lines)
        {
            LoadFromProgramCode(lines, false);
        }
        public void LoadFromProgramCode(IEnumerable<string> lines, bool merge)
        {
            // Without merge, newCalls is Calls itself, so clearing and adding below rebuild Calls
            // in place; with merge it is a separate list that is folded in afterwards.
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
                        // A stored call is the same setting when it has the same length and every
                        // argument but the last matches; only the last argument, the value, is
                        // then copied into the existing array, keeping its position. For example,
                        // stored {1,-1,10,502} and new {1,-1,10,503} leave {1,-1,10,503} in place.
                        for (int cx = Calls.Count, cp = 0; cp < cx; cp++)
                        {
                            var call = Calls[cp];
                            if (call.Length == newcall.Length)
                            {
                                overwritten = true;
                                for (int k = 0; k < call.Length - 1; k++)
                                {
                                    if (call[k] != newcall[k])
                                    {
                                        overwritten = false;
                                        break;
                                    }
                                }
                                if (overwritten)
                                {
                                    call[call.Length - 1] = newcall[call.Length - 1];
                                    break;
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
            // A valid call has at least four arguments and its first argument is exactly "1".
            if (paramList == null || paramList.Length < 4 || paramList[0] != "1")
            {
                return false;
            }
            int functionCode = -1;
            bool allNumeric = true;
            // Every argument except the last must parse as an int; the last one is not checked.
            // Index 2 is kept as the function code.
            for (int i = 0, num = paramList.Length - 1; i < num; i++)
            {
                int i32;
                if (!int.TryParse(paramList[i], out i32))
                {
                    allNumeric = false;
                    break;
                }
                if (i == 2)
                {
                    functionCode = i32;
                }
            }
            // An all-numeric list is still rejected when its function code is neither 14 nor
            // defined in CommunicationsLibrary.ETHERNET.Function_t.
            if (allNumeric &&
                functionCode != 14 &&
                !Enum.IsDefined(typeof(CommunicationsLibrary.ETHERNET.Function_t), functionCode))
            {
                return false;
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
            // Returns null when the line is not an ETHERNET command.
            return GetParamList(match.Groups[1].Value, false);
        }
        public static string[] GetParamList(string list, bool addExtraElement)
        {
            var ss = list.Split(',');
            for (int i = 0; i < ss.Length; i++)
            {
                ss[i] = ss[i].Trim();
            }
            // Appends an empty trailing slot, so "1, -1, 14" gives {"1","-1","14",""}.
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
        /// Rebuilds the command without spaces, e.g. {"1","-1","7","1"} gives "ETHERNET(1,-1,7,1)";
        /// sb is cleared first so one builder serves every call.
        /// </summary>
        private void BuildCommand(string[] p, StringBuilder sb)
        {
            sb.Clear();
            sb.Append("ETHERNET(");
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
            // A copy, so nulling entries below marks them as written without touching Calls.
            string[][] calls = Calls.ToArray();
            if (calls.Any(x => x != null && x[2] != "14"))
            {
                for (int i = 0; i < calls.Length; i++)
                {
                    var call = calls[i];
                    if (call != null && call[2] != "14")
                    {
                        var kvp = functionNames.FirstOrDefault(x => x.Key == call[2]);
                        if (kvp.Value != null)
                        {
                            storeHandler("' " + kvp.Value);
                        }
                        else
                        {
                            storeHandler("' ");
                        }
                        BuildCommand(call, sb);
                        storeHandler(sb.ToString());
                        calls[i] = null;
                    }
                }
            }
            // Second pass: function 14 calls grouped by endpoint code in endpointNames order, with
            // one header before each nonempty group; a function 14 call whose endpoint code is not
            // listed there is not written.
            if (calls.Any(x => x != null && x[2] == "14"))
            {
                foreach (var kvp in endpointNames)
                {
                    var called = false;
                    for (int i = 0; i < calls.Length; i++)
                    {
                        var call = calls[i];
                        if (call != null && call[2] == "14" && call[3] == kvp.Key)
                        {
                            if (!called)
                            {
                                called = true;
                                storeHandler("' " + kvp.Value);
                            }
                            BuildCommand(call, sb);
                            storeHandler(sb.ToString());
                            calls[i] = null;
                        }
                    }
                }
            }
            // A blank line closes the section; when Calls is empty, the early return means this
            // line is not written either.
            storeHandler(string.Empty);
        }
        public bool HasContent { get { return Calls.Count > 0; } }
    }
}
