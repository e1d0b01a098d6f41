/*
 * Starts a separate installer executable that matches the operating system's bitness, asks for it
 * to run elevated, and passes it an INF path, a device path and a driver description. It shows
 * indeterminate progress and waits for the process, checking for cancellation between waits. A
 * nonzero exit code becomes an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ComboDrive.Properties;

namespace Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard
{
    public class DriverInstallerServiceLauncher
    {
        private const string EXECUTABLE_BASE_NAME = "DriverInstallerService";

        public static void InstallDrivers(string devicePath, string pathToInf, string selectedDriverDescription, ICommunicationsContext oc)
        {
            string executableName = string.Empty;
            // The choice follows the operating system's bitness, not the bitness of the current
            // process, so a 32-bit host on 64-bit Windows still starts the _x64 build.
            if (Environment.Is64BitOperatingSystem)
            {
                executableName = string.Format("{0}{1}", EXECUTABLE_BASE_NAME, "_x64.exe");
            }
            else
            {
                executableName = string.Format("{0}{1}", EXECUTABLE_BASE_NAME, "_x86.exe");
            }
            ProcessStartInfo procStartInfo = new ProcessStartInfo(Path.Combine(AppFolders.s_MainAssemblyFolder, executableName));
            // The "runas" verb asks the shell to start the process elevated.
            procStartInfo.Verb = "runas";
            // Argument order is INF path, then device path, then description, each quoted
            // separately so embedded spaces or quotes stay inside one argument.
            procStartInfo.Arguments = string.Format("{0} {1} {2}", QuoteArgument(pathToInf), QuoteArgument(devicePath), QuoteArgument(selectedDriverDescription));

            CancelableOperation.Progress.LogMessage("Installing drivers...");
            CancelableOperation.Progress.IsIndeterminate = true;
            CancelableOperation.Progress.IsVisible = true;

            using (Process proc = Process.Start(procStartInfo))
            {
                // Waiting in 250 ms slices lets CheckForCancelAndThrow break out with an exception
                // while the installer is still running.
                while (!proc.HasExited)
                {
                    proc.WaitForExit(250);
                    oc.CheckForCancelAndThrow();
                }

                if (proc.ExitCode != 0)
                {
                    throw new ApplicationException(string.Format(Localizable.StrDriverInstallationFailedWithErrorCode_0_, proc.ExitCode));
                }
            }
        }

        /// <summary>
        /// Wraps a value in double quotes under the Windows command-line rules, where backslashes
        /// count only before a quote or at the end. For example, C:\dir\ becomes "C:\dir\\", so the
        /// closing quote is not escaped, and a\"b becomes "a\\\"b". A null value gives "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    // A run of backslashes before a quote is doubled, and one more backslash
                    // escapes the quote itself.
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                quoted.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote added next stays a real
            // delimiter.
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }
    }
}
