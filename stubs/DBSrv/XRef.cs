// Stand-in for the cross-reference tool of the IEC engine (the XRef entry points), which this
// build cannot have. Its automatic replace does the work for the program code files of a project
// folder: each whole-word, case-insensitive occurrence of a symbol is replaced, in the files of the
// program that owns the group given (a local variable), or in every file (no group, a global group).
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class XRef
    {
        /// <summary>
        /// Replaces the symbol in the code files of the project folder (its own file and the
        /// compiler's output left aside), only in the files of the program owning groupId when a
        /// program owns it; the result is the number of files changed.
        /// </summary>
        public static uint XRef_AutoReplaceInFiles(IntPtr hwnd, string projectPath, string searchFor, string replaceWith, IntPtr reserved1, IntPtr reserved2, uint options, uint groupId)
        {
            if (string.IsNullOrEmpty(searchFor) || string.IsNullOrEmpty(projectPath) || !Directory.Exists(projectPath))
                return 0;
            Regex symbol = new Regex(@"\b" + Regex.Escape(searchFor) + @"\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            string program = DBSrv.OwnerProgramName(groupId);
            uint changed = 0;
            foreach (string file in Directory.GetFiles(projectPath, program == null ? "*" : program + ".*"))
            {
                if (ProjectStore.IsStoreFile(file))
                    continue;
                string text = File.ReadAllText(file, Encoding.UTF8);
                string replaced = symbol.Replace(text, replaceWith ?? string.Empty);
                if (replaced != text)
                {
                    File.WriteAllText(file, replaced, new UTF8Encoding(false));
                    changed++;
                }
            }
            return changed;
        }
    }
}
