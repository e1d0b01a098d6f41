// Stand-in for the compiler of the IEC engine (the Cmp entry points), which this build cannot
// have. It does not generate code: a build checks that every program of the saved project has its
// source file, writes the application file that a task's GetExecutablePath names (Appli.xti, this
// build's own plain listing of the programs, then of the declared variables with their initial
// values) and reports its lines to the log it is given. A
// project needs a build when the application file is missing or older than a project file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Receives the lines a build writes (the compiler's log window).
    /// </summary>
    public sealed class CmpLog
    {
        public event Action<string> LineLogged;

        internal void Log(string line)
        {
            LineLogged?.Invoke(line);
        }
    }

    public static class Cmp
    {
        /// <summary>
        /// The application file a build writes in the project folder.
        /// </summary>
        public const string ApplicationFile = "Appli.xti";

        /// <summary>
        /// Starts a line of the application file that declares a variable: "VAR path initialValue".
        /// </summary>
        internal const string ApplicationVariable = "VAR";

        private static string ApplicationPath(string projectPath)
        {
            return Path.Combine(projectPath ?? string.Empty, ApplicationFile);
        }

        /// <summary>
        /// Builds the project saved in the folder. Lines: "Compiling name..." per program,
        /// "name(0): error: source file missing" for a program whose code file is missing, and
        /// "n error(s), m warning(s)" at the end. True when there is no error.
        /// </summary>
        public static bool BuildDefault(string projectPath, CmpLog log)
        {
            List<string> lines = new List<string>();
            int errors = 0;
            if (string.IsNullOrEmpty(projectPath) || !Directory.Exists(projectPath))
            {
                lines.Add(string.Format("{0}(0): error: project folder not found", projectPath));
                errors++;
            }
            else
            {
                foreach (ProjectStore.ProgramRecord program in ProjectStore.ReadPrograms(projectPath))
                {
                    lines.Add(string.Format("Compiling {0}...", program.Name));
                    if (program.IsCode && !Directory.GetFiles(projectPath, program.Name + ".*").Any(f => !ProjectStore.IsStoreFile(f)))
                    {
                        lines.Add(string.Format("{0}(0): error: source file missing", program.Name));
                        errors++;
                    }
                }
            }
            lines.Add(string.Format("{0} error(s), 0 warning(s)", errors));
            foreach (string line in lines)
            {
                if (log != null)
                    log.Log(line);
            }
            if (errors == 0)
                File.WriteAllLines(ApplicationPath(projectPath), lines.Where(l => l.StartsWith("Compiling ", StringComparison.Ordinal)).Select(l => l.Substring(10).TrimEnd('.'))
                                   .Concat(ProjectStore.ReadVariables(projectPath).Select(v => ApplicationVariable + " " + v.Key + " " + v.Value)));
            else
                CleanProject(projectPath);
            return errors == 0;
        }

        /// <summary>
        /// True when the application file is missing or older than any other file of the folder.
        /// </summary>
        public static bool NeedBuild(string projectPath, uint options)
        {
            string application = ApplicationPath(projectPath);
            if (!File.Exists(application))
                return true;
            DateTime built = File.GetLastWriteTimeUtc(application);
            return Directory.GetFiles(projectPath).Any(f => string.Compare(f, application, StringComparison.OrdinalIgnoreCase) != 0 && File.GetLastWriteTimeUtc(f) > built);
        }

        /// <summary>
        /// Removes the application file.
        /// </summary>
        public static void CleanProject(string projectPath)
        {
            string application = ApplicationPath(projectPath);
            if (File.Exists(application))
                File.Delete(application);
        }
    }
}
