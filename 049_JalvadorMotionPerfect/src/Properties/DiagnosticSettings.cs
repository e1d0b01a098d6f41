namespace Jalvador.MotionPerfect.Properties {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    
    
    /// <summary>
    /// The diagnostics (communications) logging settings: where the events go (debug output, a log
    /// file in a folder), which events are logged, the viewer of the log files.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class DiagnosticSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Name of the log file in the log folder.
        /// </summary>
        public const string DebugLogFileName = "MPDiagnostics.log";
        
        private static DiagnosticSettings defaultInstance = ((DiagnosticSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new DiagnosticSettings())));
        
        public static DiagnosticSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableLogToDebugOutput {
            get {
                return ((bool)(this["EnableLogToDebugOutput"]));
            }
            set {
                this["EnableLogToDebugOutput"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableLogToFile {
            get {
                return ((bool)(this["EnableLogToFile"]));
            }
            set {
                this["EnableLogToFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IncludeTimeStamp {
            get {
                return ((bool)(this["IncludeTimeStamp"]));
            }
            set {
                this["IncludeTimeStamp"] = value;
            }
        }
        
        /// <summary>
        /// Folder of the log files; empty: the default (DebugLogs in the application data).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogFilesPath {
            get {
                return ((string)(this["LogFilesPath"]));
            }
            set {
                this["LogFilesPath"] = value;
            }
        }
        
        /// <summary>
        /// Program that views the log files; empty: the one the system opens them with.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogFileViewer {
            get {
                return ((string)(this["LogFileViewer"]));
            }
            set {
                this["LogFileViewer"] = value;
            }
        }
        
        /// <summary>
        /// The logged events: their ids, separated by ';'.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EnabledEventIDs {
            get {
                return ((string)(this["EnabledEventIDs"]));
            }
            set {
                this["EnabledEventIDs"] = value;
            }
        }
        
        /// <summary>
        /// The log folder that is used: the set one, else DebugLogs in the application data.
        /// </summary>
        public string LogFilesPathOrDefault {
            get {
                return string.IsNullOrEmpty(LogFilesPath) ? Path.Combine(global::Jalvador.AppFolders.s_AppDataAbsFolder, "DebugLogs") : LogFilesPath;
            }
            set {
                if (LogFilesPathOrDefault != value) {
                    LogFilesPath = value;
                    OnPropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs("LogFilesPathOrDefault"));
                }
            }
        }
        
        /// <summary>
        /// The logged events' ids.
        /// </summary>
        public IEnumerable<Guid> EnabledEventsIDsList {
            get {
                Guid id;
                return (EnabledEventIDs ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(s => Guid.TryParse(s, out id)).Select(s => Guid.Parse(s)).ToList();
            }
            set {
                EnabledEventIDs = string.Join(";", (value ?? Enumerable.Empty<Guid>()).Select(g => g.ToString()));
            }
        }
        
        /// <summary>
        /// True while any logging is on.
        /// </summary>
        public bool IsLogging {
            get {
                return EnableLogToDebugOutput || EnableLogToFile;
            }
        }
        
        /// <summary>
        /// Turns all logging off and saves it.
        /// </summary>
        public void DisableLogging() {
            EnableLogToDebugOutput = false;
            EnableLogToFile = false;
            Save();
        }
        
        /// <summary>
        /// The log file (in the log folder, created when missing); null when the folder cannot be made.
        /// </summary>
        public string GetDebugLogFilePath() {
            try {
                string folder = LogFilesPathOrDefault;
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, DebugLogFileName);
            }
            catch (Exception) {
                return null;
            }
        }
        
        /// <summary>
        /// Empties the log folder's log files (a file the logger still writes stays); unless quiet,
        /// tells the user what could not be removed.
        /// </summary>
        public void ResetLogFiles(global::System.Windows.Window owner, bool quiet) {
            string folder = LogFilesPathOrDefault;
            if (!Directory.Exists(folder)) {
                return;
            }
            List<string> failed = new List<string>();
            foreach (string file in Directory.GetFiles(folder, "*.log")) {
                try {
                    File.Delete(file);
                }
                catch (Exception) {
                    failed.Add(Path.GetFileName(file));
                }
            }
            if (!quiet && failed.Count > 0) {
                string text = string.Join(Environment.NewLine, failed);
                if (owner != null) {
                    global::System.Windows.MessageBox.Show(owner, text);
                }
                else {
                    global::System.Windows.MessageBox.Show(text);
                }
            }
        }
        
        /// <summary>
        /// Opens the log file with the set viewer (else as the system opens it).
        /// </summary>
        public void ViewLogFiles() {
            string path = GetDebugLogFilePath();
            if (path == null || !File.Exists(path)) {
                path = LogFilesPathOrDefault;
            }
            if (string.IsNullOrEmpty(LogFileViewer)) {
                Process.Start(path);
            }
            else {
                Process.Start(LogFileViewer, "\"" + path + "\"");
            }
        }
    }
}
