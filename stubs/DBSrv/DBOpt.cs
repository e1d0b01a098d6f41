// Stand-in for the project options of the IEC engine (the DBOpt entry points), which this build
// cannot have: the list of library objects a project refers to (kept in a file of the project
// folder, this build's own name), the counts of the variables an online change must make room
// for (read from the saved project), and the library editor, which has no window here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class DBOpt
    {
        /// <summary>
        /// File of the external references in the project folder (this build's own name).
        /// </summary>
        private const string ExternsFileName = "Externs.xml";

        /// <summary>
        /// The library editor: it applies the library references stored in the project's
        /// properties, which needs nothing more here. Zero when done.
        /// </summary>
        public static uint EditLibraries(IntPtr hwnd, string projectPath, uint options)
        {
            return string.IsNullOrEmpty(projectPath) ? 1u : 0u;
        }

        /// <summary>
        /// With a text, stores it as the project's list of external references and gives
        /// IntPtr.Zero; with null, gives the stored list (an empty "extobj" list when none).
        /// </summary>
        public static IntPtr SelectExterns(string projectPath, string references)
        {
            string path = Path.Combine(projectPath ?? string.Empty, ExternsFileName);
            if (references != null)
            {
                File.WriteAllText(path, references, new UTF8Encoding(false));
                return IntPtr.Zero;
            }
            return DBSrv.ToBuffer(File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "<extobj />");
        }

        /// <summary>
        /// Fills the counts of the saved project's variables by kind, in this order: 8, 16, 32 and
        /// 64 bit data, timers, active timers (none), strings, string buffer bytes, function block
        /// instances, their buffers (none), published variables (none), constants (none) and
        /// programs. The result is the number of counts written.
        /// </summary>
        public static int GetOlcUsedQty(string projectPath, uint[] info, uint count)
        {
            if (info == null)
                return 0;
            string store = Path.Combine(projectPath ?? string.Empty, DBSrv.StoreFileName);
            if (!File.Exists(store))
                return 0;
            uint[] counts = new uint[13];
            Dictionary<string, string> typeNames = new Dictionary<string, string>();
            List<string[]> variables = new List<string[]>();
            foreach (string line in File.ReadAllLines(store, Encoding.UTF8).Skip(1))
            {
                string[] f = line.Split('\t').Skip(1).Select(Uri.UnescapeDataString).ToArray();
                if (!line.StartsWith("OBJ\t", StringComparison.Ordinal))
                    continue;
                if (f[1] == "Type" || f[1] == "Program")
                    typeNames[f[0]] = f[9];
                if (f[1] == "Program")
                    counts[12]++;
                else if (f[1] == "Variable")
                    variables.Add(f);
            }
            foreach (string[] v in variables)
            {
                string type;
                typeNames.TryGetValue(v[7], out type);
                uint items = Math.Max(1u, uint.Parse(v[5], CultureInfo.InvariantCulture));
                switch ((type ?? string.Empty).ToUpperInvariant())
                {
                    case "BOOL": case "SINT": case "USINT": case "BYTE": counts[0] += items; break;
                    case "INT": case "UINT": case "WORD": counts[1] += items; break;
                    case "DINT": case "UDINT": case "DWORD": case "REAL": counts[2] += items; break;
                    case "LINT": case "ULINT": case "LWORD": case "LREAL": counts[3] += items; break;
                    case "TIME": counts[4] += items; break;
                    case "STRING":
                        counts[6] += items;
                        counts[7] += items * uint.Parse(v[6], CultureInfo.InvariantCulture);
                        break;
                    default: counts[8] += items; break;
                }
            }
            int n = (int)Math.Min(Math.Min(count, (uint)info.Length), (uint)counts.Length);
            Array.Copy(counts, info, n);
            return n;
        }
    }
}
