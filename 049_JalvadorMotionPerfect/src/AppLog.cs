using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Text;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The program's log: every message of the shared Logger is appended to MotionPerfectLog.mplog
    /// in the application data (one log per AppDomain that initialises it), unhandled exceptions
    /// are written to the crash log (Solution.SugestSendErrorReport offers to report it on the next
    /// start), and the writers of the system information that logs and problem reports include.
    /// </summary>
    internal static class AppLog
    {
        /// <summary>
        /// The program's log file in the application data.
        /// </summary>
        public const string LogFileName = "MotionPerfectLog.mplog";
        /// <summary>
        /// What an unhandled exception leaves in the application data.
        /// </summary>
        public const string CrashLogFileName = "MotionPerfectCrash.mplog";

        private static readonly object s_lock = new object();
        private static string s_logFile;

        #region Init
        /// <summary>
        /// Starts the log of this AppDomain (the solution's).
        /// </summary>
        public static void DefaultInit()
        {
            lock (s_lock)
            {
                if (s_logFile != null)
                {
                    return;
                }
                s_logFile = Path.Combine(AppFolders.s_AppDataAbsFolder, LogFileName);
                Logger.LogMessageEvent += OnLogMessage;
            }
        }

        /// <summary>
        /// Starts the log of a controller's AppDomain; its exceptions are logged from the start.
        /// </summary>
        public static void DefaultInit(SolutionItem item)
        {
            DefaultInit();
            AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionEventHandler;
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;
        }

        private static void OnLogMessage(LogMessageType type, string message, ExceptionInfo error, LogMessageSystemInfo logMessageSystemInfo)
        {
            try
            {
                lock (s_lock)
                {
                    using (StreamWriter sw = new StreamWriter(s_logFile, true, Encoding.Unicode))
                    {
                        WriteLogEvent(sw, new SessionLog.LogEntry(type, message, error));
                    }
                }
            }
            catch (Exception)
            {
                // the log must never take the program down
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Logs an exception with what was being done.
        /// </summary>
        public static void LogException(string context, Exception ex)
        {
            Logger.LogMessage(LogMessageType.Error, string.Format("{0}: {1}", context, ex != null ? ex.Message : string.Empty), ex);
        }

        /// <summary>
        /// An exception nothing caught: logged, and written to the crash log.
        /// </summary>
        public static void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            LogException("Unhandled exception", ex);
            try
            {
                using (StreamWriter sw = new StreamWriter(Path.Combine(AppFolders.s_AppDataAbsFolder, CrashLogFileName), false, Encoding.Unicode))
                {
                    WriteEnvironment(sw, "Crash", true);
                    sw.WriteLine(e.ExceptionObject != null ? e.ExceptionObject.ToString() : string.Empty);
                    WriteProcessInfo(sw);
                    WriteLoadedModules(sw);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One log entry: time, type, message, the error and the system information it carries.
        /// </summary>
        public static void WriteLogEvent(StreamWriter sw, SessionLog.LogEntry entry)
        {
            sw.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", entry.Time, entry.Type, entry.Message);
            if (entry.Error != null)
            {
                sw.WriteLine(entry.Error.ToString());
            }
            if (!string.IsNullOrEmpty(entry.Data))
            {
                sw.WriteLine(entry.Data);
            }
        }
        #endregion

        #region Files
        /// <summary>
        /// Writes a session's log (its header with the chosen system information, then its entries).
        /// </summary>
        public static void SaveSessionLog(string file, SessionLog sessionLog, LogMessageSystemInfo sysInfo)
        {
            using (StreamWriter sw = new StreamWriter(file, false, Encoding.Unicode))
            {
                WriteEnvironment(sw, "Session", false);
                WriteSystemInfo(sw, sysInfo);
                if (sessionLog != null)
                {
                    foreach (SessionLog.LogEntry entry in sessionLog.LogEntries)
                    {
                        WriteLogEvent(sw, entry);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the program's log to the file and packs it beside it as a .zip; with a password
        /// the copy is not kept unpacked.
        /// </summary>
        public static void SaveLogToFileAndZip(string file, string password)
        {
            lock (s_lock)
            {
                string logFile = s_logFile ?? Path.Combine(AppFolders.s_AppDataAbsFolder, LogFileName);
                if (File.Exists(logFile))
                {
                    File.Copy(logFile, file, true);
                }
                else
                {
                    using (StreamWriter sw = new StreamWriter(file, false, Encoding.Unicode))
                    {
                        WriteEnvironment(sw, "Log", false);
                    }
                }
            }
            string zipFile = Path.ChangeExtension(file, ".zip");
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(file, Path.GetFileName(file));
            }
            if (!string.IsNullOrEmpty(password))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Writes all the system information to the file.
        /// </summary>
        public static void SaveSystemInfoToFile(string file)
        {
            using (StreamWriter sw = new StreamWriter(file, false, Encoding.Unicode))
            {
                WriteEnvironment(sw, "System", true);
                WriteSystemInfo(sw, LogMessageSystemInfo.All);
            }
        }

        private static void WriteSystemInfo(StreamWriter sw, LogMessageSystemInfo sysInfo)
        {
            if ((sysInfo & LogMessageSystemInfo.ConnectionInfo) != 0) WriteConnectionInfo(sw, MPSingletons.Controller as Controller);
            if ((sysInfo & LogMessageSystemInfo.EnvironmentVariables) != 0) WriteEnvironmentVariables(sw);
            if ((sysInfo & LogMessageSystemInfo.CPUInfo) != 0) WriteCPUsInfo(sw);
            if ((sysInfo & LogMessageSystemInfo.MemoryInfo) != 0) WriteMemotyInfo(sw);
            if ((sysInfo & LogMessageSystemInfo.DisplayInfo) != 0) WriteDisplayInfo(sw);
            if ((sysInfo & LogMessageSystemInfo.GraphicsCard) != 0) WriteGraphicsCard(sw);
            if ((sysInfo & LogMessageSystemInfo.LoadedModules) != 0) WriteLoadedModules(sw);
            if ((sysInfo & LogMessageSystemInfo.PluginInfo) != 0) WritePluginInfo(sw);
            if ((sysInfo & LogMessageSystemInfo.ProcessInfo) != 0) WriteProcessInfo(sw);
            if ((sysInfo & LogMessageSystemInfo.RegionInfo) != 0) WriteOSLocaleInfo(sw);
            if ((sysInfo & LogMessageSystemInfo.SkinInfo) != 0) WriteSkinInfo(sw);
        }
        #endregion

        #region System information
        /// <summary>
        /// The header: what is logged, when, by which program version on which system.
        /// </summary>
        public static void WriteEnvironment(StreamWriter sw, string title, bool withMachineName)
        {
            sw.WriteLine("==== {0} {1:yyyy-MM-dd HH:mm:ss} ====", title, DateTime.Now);
            sw.WriteLine("MotionPerfect {0}", Utility.AppVersion.UIVersionWithBuildNum);
            sw.WriteLine("OS: {0} ({1}-bit process, {2}-bit OS)", Environment.OSVersion, Environment.Is64BitProcess ? 64 : 32, Environment.Is64BitOperatingSystem ? 64 : 32);
            sw.WriteLine("CLR: {0}", Environment.Version);
            if (withMachineName)
            {
                sw.WriteLine("Machine: {0}", Environment.MachineName);
            }
        }

        public static void WriteConnectionInfo(StreamWriter sw, Controller controller)
        {
            sw.WriteLine("== Connection ==");
            if (controller == null)
            {
                sw.WriteLine("(no controller)");
                return;
            }
            sw.WriteLine("Connection: {0}", controller.ConnectionInfo);
            sw.WriteLine("State: {0}", controller.ConnectionState);
            sw.WriteLine("Controller: {0} {1}", controller.ProductName, controller.FullVersionString);
        }

        public static void WriteEnvironmentVariables(StreamWriter sw)
        {
            sw.WriteLine("== Environment variables ==");
            foreach (DictionaryEntry de in Environment.GetEnvironmentVariables().Cast<DictionaryEntry>().OrderBy(d => d.Key.ToString()))
            {
                sw.WriteLine("{0}={1}", de.Key, de.Value);
            }
        }

        public static void WriteCPUsInfo(StreamWriter sw)
        {
            sw.WriteLine("== CPU ==");
            sw.WriteLine("Processors: {0}", Environment.ProcessorCount);
            WriteWmi(sw, "SELECT Name, NumberOfCores, MaxClockSpeed FROM Win32_Processor");
        }

        public static void WriteMemotyInfo(StreamWriter sw)
        {
            sw.WriteLine("== Memory ==");
            using (Process p = Process.GetCurrentProcess())
            {
                sw.WriteLine("Working set: {0:N0} bytes, private: {1:N0} bytes, managed: {2:N0} bytes",
                    p.WorkingSet64, p.PrivateMemorySize64, GC.GetTotalMemory(false));
            }
            WriteWmi(sw, "SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem");
        }

        public static void WriteDisplayInfo(StreamWriter sw)
        {
            sw.WriteLine("== Displays ==");
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                sw.WriteLine("{0}: {1}{2}, {3} bpp", screen.DeviceName, screen.Bounds, screen.Primary ? " (primary)" : string.Empty, screen.BitsPerPixel);
            }
        }

        public static void WriteGraphicsCard(StreamWriter sw)
        {
            sw.WriteLine("== Graphics card ==");
            WriteWmi(sw, "SELECT Name, DriverVersion, AdapterRAM FROM Win32_VideoController");
        }

        public static void WriteLoadedModules(StreamWriter sw)
        {
            sw.WriteLine("== Loaded assemblies ==");
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.FullName))
            {
                string location = assembly.IsDynamic ? "(dynamic)" : assembly.Location;
                sw.WriteLine("{0} {1}", assembly.FullName, location);
            }
        }

        public static void WritePluginInfo(StreamWriter sw)
        {
            sw.WriteLine("== Plug-ins ==");
            SolutionItem item = SolutionItem.Instance;
            if (item == null)
            {
                return;
            }
            foreach (IPlugInInfo info in item.PlugInInfos)
            {
                sw.WriteLine("{0} ({1}){2}", info.FriendlyName, info.GetType().Assembly.GetName().Version,
                    item.GetPlugIn(info) != null ? string.Empty : " not used");
            }
        }

        public static void WriteProcessInfo(StreamWriter sw)
        {
            sw.WriteLine("== Process ==");
            using (Process p = Process.GetCurrentProcess())
            {
                sw.WriteLine("{0} (id {1}), started {2}, threads {3}, handles {4}",
                    p.ProcessName, p.Id, p.StartTime, p.Threads.Count, p.HandleCount);
            }
            sw.WriteLine("AppDomain: {0}", AppDomain.CurrentDomain.FriendlyName);
        }

        public static void WriteOSLocaleInfo(StreamWriter sw)
        {
            sw.WriteLine("== Regional settings ==");
            sw.WriteLine("Culture: {0}, UI culture: {1}, installed UI culture: {2}",
                CultureInfo.CurrentCulture.Name, CultureInfo.CurrentUICulture.Name, CultureInfo.InstalledUICulture.Name);
        }

        public static void WriteSkinInfo(StreamWriter sw)
        {
            sw.WriteLine("== Skin ==");
            sw.WriteLine("{0} ({1} dpi)", SkinService.Instance.SkinId, SkinService.Instance.Dpi);
        }

        private static void WriteWmi(StreamWriter sw, string query)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        sw.WriteLine(string.Join(", ", mo.Properties.Cast<PropertyData>().Select(pd => pd.Name + "=" + pd.Value)));
                    }
                }
            }
            catch (Exception ex)
            {
                sw.WriteLine(ex.Message);
            }
        }
        #endregion
    }
}
