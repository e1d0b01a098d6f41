/*
 * Collects messages raised by Logger.LogMessageEvent into an in-memory list and appends them in
 * batches to one .mplog file per session in the given folder. All file work runs on a single task
 * chain built by AddNewTask, so the old-file sweep, file creation, batch writes and full saves run
 * in the order they were queued. Entries are written when more than 20 are pending, on an Exit
 * message, after 10 seconds without new messages, on SaveToFile and on Dispose. Until InitLog
 * succeeds, nothing is written and entries only accumulate. A failed write puts its entries back
 * at the front of the list so the next save retries them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.Threading;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Owns the Logger subscription, the pending-entry list, the write chain and the auto-save
    /// timer; dispose it so the remaining entries reach the file.
    /// </summary>
    public class SessionLog : IDisposable
    {
        /// <summary>
        /// One logged message, stamped with local time when it is created; Data holds the system
        /// info text collected for it, empty when none was requested.
        /// </summary>
        public class LogEntry
        {
            public LogMessageType Type { get; private set; }
            public string Message { get; private set; }
            public ExceptionInfo Error { get; private set; }
            public DateTime Time { get; private set; }
            public string Data { get; }
            public LogEntry(LogMessageType type, string message, ExceptionInfo error, string data = null)
            {
                Time = DateTime.Now;
                Type = type;
                Message = message;
                Error = error;
                Data = data;
            }
        }

        public const string SESSION_LOG_PREFIX = "MPSessionLog_";
        public const string SESSION_LOG_FOLDER = "SessionLogs";

        /// <summary>
        /// Holds entries not yet handed to a write; it is also the lock object guarding itself and
        /// _lastLoggedError.
        /// </summary>
        private List<LogEntry> _logEntries = new List<LogEntry>();
        /// <summary>
        /// Tail of the write chain, or null when no queued action is pending.
        /// </summary>
        private Task _saveLogTask;
        /// <summary>
        /// Number of queued chain actions not yet completed; CompleteTask resets the chain when it
        /// reaches zero.
        /// </summary>
        private int _runningTask;
        private readonly string _logFolder;
        /// <summary>
        /// Set only by a successful InitLog, just before _initialised.
        /// </summary>
        private string _currentLogFile;
        private bool _initialised;
        private const int AUTO_SAVE_INTERVAL = 10000;
        private Timer _autoSaveTimer;
        /// <summary>
        /// Lets an error object reported twice in a row be recorded once.
        /// </summary>
        private ExceptionInfo _lastLoggedError;
        private const int MAX_LOG_ENTRIES = 1000;
        private const int AUTO_SAVE_ENTRIES = 20;
        private readonly object _taskLock = new object();
        private readonly object _timerLock = new object();

        /// <summary>
        /// Subscribes before the file exists, so messages from startup are kept in memory until the
        /// log is ready. The sweep is queued before InitLog, so it runs first. The timer is created
        /// without a due time and stays idle until StartAutoUpdate.
        /// </summary>
        public SessionLog(string logFolder)
        {
            _logFolder = logFolder;
            Logger.LogMessageEvent += OnLoggerLogMessageEvent;
            AddNewTask(DeleteOldLogFiles);
            AddNewTask(InitLog);
            _autoSaveTimer = new Timer(AutoSave);
        }

        /// <summary>
        /// The Timer(callback) constructor passes the timer itself as state. The timer is stopped
        /// before the blocking save so it cannot fire again while the save waits.
        /// </summary>
        private void AutoSave(object state)
        {
            if (state is Timer)
            {
                StopAutoUpdate();
                SaveAllEntries();
            }
        }

        /// <summary>
        /// Each call moves the due time to 10 s from now, so a steady stream of messages keeps
        /// pushing the auto save back. Before initialisation it does nothing.
        /// </summary>
        private void StartAutoUpdate()
        {
            lock (_timerLock)
            {
                if (_initialised)
                    _autoSaveTimer?.Change(AUTO_SAVE_INTERVAL, AUTO_SAVE_INTERVAL);
            }
        }

        private void StopAutoUpdate()
        {
            lock (_timerLock)
            {
                _autoSaveTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on whichever thread logged the message; the whole update is done under the
        /// _logEntries lock.
        /// </summary>
        private void OnLoggerLogMessageEvent(LogMessageType type, string message, ExceptionInfo error, LogMessageSystemInfo logMessageSystemInfo)
        {
            lock (_logEntries)
            {
                // Only an error equal to the one logged just before is dropped; null errors never
                // match this test.
                if (error != null && error == _lastLoggedError)
                    return;

                _lastLoggedError = error;
                // When the list holds 1001 entries, the oldest is removed before the add, so the
                // list never grows past 1001.
                if (_logEntries.Count > MAX_LOG_ENTRIES)
                    _logEntries.RemoveAt(0);


                // Add SystemInfo for errors
                if (type == LogMessageType.Error)
                    logMessageSystemInfo |= LogMessageSystemInfo.ProcessInfo;

                // System info is gathered now, at log time, and stored with the entry rather than
                // when it is written.
                _logEntries.Add(new LogEntry(type, message, error, GetSystemInfo(logMessageSystemInfo)));

                // Before InitLog succeeds there is no file, so entries stay in the list and the
                // timer is not started.
                if (_initialised)
                {
                    if (_logEntries.Count > AUTO_SAVE_ENTRIES || type == LogMessageType.Exit)
                    {
                        // Start auto save task
                        // More than 20 entries since last auto save or application closing
                        int entries2Save = Math.Min(_logEntries.Count, AUTO_SAVE_ENTRIES);
                        // The oldest entries are removed before the write is queued, so a later
                        // message cannot pick up the same entries again. For example, 21 pending
                        // gives one batch of 20 and leaves 1.
                        var entriesForSave = _logEntries.Take(entries2Save).ToList();
                        _logEntries.RemoveRange(0, entries2Save);
                        AddNewTask(() =>
                        {
                            try
                            {
                                SaveEvents(entriesForSave);
                            }
                            catch (Exception ex)
                            {
                                // This runs on the chain's thread, so the lock is taken again;
                                // inserting at index 0 keeps the failed entries ahead of newer
                                // ones.
                                AppLog.LogException("Adding of log entries to session log fail.", ex);
                                lock (_logEntries)
                                    _logEntries.InsertRange(0, entriesForSave);
                            }
                        });
                    }

                    // The timer runs only while something remains unsaved.
                    if (_logEntries.Count > 0)
                        StartAutoUpdate();
                    else
                        StopAutoUpdate();
                }
            }
        }

        /// <summary>
        /// Writes each section selected in the flags into a memory stream and reads it back as one
        /// string. None gives an empty string, and a failure gives an error text instead of an
        /// exception.
        /// </summary>
        private string GetSystemInfo(LogMessageSystemInfo logMessageSystemInfo)
        {
            string info = string.Empty;
            if (logMessageSystemInfo != LogMessageSystemInfo.None)
            {
                StreamWriter sw = new StreamWriter(new MemoryStream());
                try
                {
                    if ((logMessageSystemInfo & LogMessageSystemInfo.ConnectionInfo) != 0)
                        AppLog.WriteConnectionInfo(sw, MPSingletons.Controller as Controller);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.EnvironmentVariables) != 0)
                        AppLog.WriteEnvironmentVariables(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.CPUInfo) != 0)
                        AppLog.WriteCPUsInfo(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.MemoryInfo) != 0)
                        AppLog.WriteMemotyInfo(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.DisplayInfo) != 0)
                        AppLog.WriteDisplayInfo(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.GraphicsCard) != 0)
                        AppLog.WriteGraphicsCard(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.LoadedModules) != 0)
                        AppLog.WriteLoadedModules(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.PluginInfo) != 0)
                        AppLog.WritePluginInfo(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.ProcessInfo) != 0)
                        AppLog.WriteProcessInfo(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.RegionInfo) != 0)
                        AppLog.WriteOSLocaleInfo(sw);

                    if ((logMessageSystemInfo & LogMessageSystemInfo.SkinInfo) != 0)
                        AppLog.WriteSkinInfo(sw);


                    // Pushes buffered text into the MemoryStream before it is read back from the
                    // start.
                    sw.Flush();
                    using (StreamReader sr = new StreamReader(sw.BaseStream))
                    {
                        sw = null; // stream is now closed by StreamReader
                        sr.BaseStream.Seek(0, SeekOrigin.Begin);
                        info = sr.ReadToEnd();
                    }

                }
                catch (Exception ex)
                {
                    info = "Collection of system information fail:" + ex.Message;
                }
                finally
                {
                    // Disposes the writer only when the reader was never created.
                    sw?.Dispose();
                }
            }
            return info;
        }

        /// <summary>
        /// Runs the first action with Task.Run and chains each later one with ContinueWith on the
        /// current tail, so actions run one at a time in call order. The default continuation also
        /// runs after a faulted predecessor. The returned task faults if this action throws, which
        /// lets a caller that waits on it see the failure.
        /// </summary>
        private Task AddNewTask(Action action)
        {
            lock (_taskLock)
            {
                if (_saveLogTask == null)
                {
                    _runningTask = 1;
                    _saveLogTask = Task.Run(() =>
                    {
                        action();
                        CompleteTask();
                    });
                }
                else
                {
                    _runningTask++;
                    _saveLogTask = _saveLogTask.ContinueWith((t) =>
                    {
                        action();
                        CompleteTask();
                    });
                }
            }
            return _saveLogTask;
        }

        /// <summary>
        /// Called at the end of each chained action; clearing _saveLogTask once the count is zero
        /// makes the next AddNewTask start a new chain.
        /// </summary>
        private void CompleteTask()
        {
            lock (_taskLock)
            {
                _runningTask--;
                if (_runningTask < 1)
                {
                    // Oké, no more tasks
                    _saveLogTask = null;
                }
            }
        }

        /// <summary>
        /// Returns false before the log file exists. Otherwise it writes all pending entries and
        /// the optional info section, then copies the file. Errors are swallowed, and the result is
        /// simply whether fileName exists afterwards.
        /// </summary>
        internal bool SaveToFile(string fileName, LogMessageSystemInfo sysInfo)
        {
            if (!_initialised)
                return false;
            try
            {
                SaveAllEntries();
                if (sysInfo != LogMessageSystemInfo.None)
                    AddSystemInfoSection(sysInfo);

                File.Copy(_currentLogFile, fileName);
            }
            catch
            {
            }

            return File.Exists(fileName);
        }

        /// <summary>
        /// Appends a "[Session]" header and the collected text directly to the file, off the chain;
        /// nothing is written when the text is blank.
        /// </summary>
        private void AddSystemInfoSection(LogMessageSystemInfo sysInfo)
        {
            string si = GetSystemInfo(sysInfo);
            if (!string.IsNullOrWhiteSpace(si))
            {
                using (var outStream = new StreamWriter(_currentLogFile, append: true, encoding: Encoding.Unicode))
                {
                    outStream.WriteLine(string.Format("[{0}]", "Session"));
                    outStream.WriteLine(si);
                }
            }
        }

        /// <summary>
        /// Hands every pending entry to the chain and blocks until it is written. If the write
        /// throws, Wait rethrows it and the catch below restores the entries.
        /// </summary>
        private void SaveAllEntries()
        {
            IEnumerable<LogEntry> entriesForSave = null;
            try
            {
                lock (_logEntries)
                {
                    entriesForSave = _logEntries.ToList();
                    _logEntries.Clear();
                }
                // Written on the task chain, after any batch queued before it.
                AddNewTask(() => SaveEvents(entriesForSave)).Wait();
            }
            catch
            {
                // As with a failed batch, the entries go back at the front and the next save
                // retries them.
                lock (_logEntries)
                    _logEntries.InsertRange(0, entriesForSave);
            }
        }

        /// <summary>
        /// Opens the file in append mode for each batch, using the same UTF-16 encoding that
        /// InitLog used to create it.
        /// </summary>
        private void SaveEvents(IEnumerable<LogEntry> logEntries)
        {
            using (var sw = new StreamWriter(_currentLogFile, append: true, encoding: Encoding.Unicode))
            {
                foreach (var entry in logEntries)
                    AppLog.WriteLogEvent(sw, entry);
            }
        }

        /// <summary>
        /// The name is the prefix, the local time as yyyyMMdd_HHmmss, and a random part. If that
        /// file exists, _0, _1 and so on are appended until a free name is found. For example, a
        /// clash on the base name tries ..._0.mplog next, then ..._1.mplog.
        /// </summary>
        private void InitLog()
        {
            string randomPrefix = Path.GetRandomFileName().Replace('.', 'a').Replace('_', 'a');// Letters and numbers only
            if (!Directory.Exists(_logFolder))
                Directory.CreateDirectory(_logFolder);

            string logFileName = string.Empty;
            int logId = 0;
            string yyyyMMdd_HHmmss = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            do
            {
                if (string.IsNullOrWhiteSpace(logFileName))
                    logFileName = Path.Combine(_logFolder, string.Format("{0}{1}_{2}.mplog", SESSION_LOG_PREFIX, yyyyMMdd_HHmmss, randomPrefix));
                else
                {
                    logFileName = Path.Combine(_logFolder, string.Format("{0}{1}_{2}_{3}.mplog", SESSION_LOG_PREFIX, yyyyMMdd_HHmmss, randomPrefix, logId));
                    ++logId;
                }
            }
            while (File.Exists(logFileName));
            try
            {
                // The header is written with append off, and _initialised is set only after it
                // succeeds; a failure is logged and the session stays memory-only.
                using (var sw = new StreamWriter(logFileName, false, Encoding.Unicode))
                    AppLog.WriteEnvironment(sw, "Session", false);

                _currentLogFile = logFileName;
                _initialised = true;
            }
            catch (Exception ex)
            {
                AppLog.LogException("Session log creation", ex);
            }
        }

        /// <summary>
        /// Reads the day from the second underscore-separated part of each name. As an integer in
        /// yyyyMMdd form, a smaller value is an earlier day. A name whose second part is not a
        /// number makes int.Parse throw, and the outer catch then ends the sweep for the remaining
        /// files.
        /// </summary>
        private void DeleteOldLogFiles()
        {
            try
            {
                // Get MPSessionLog_YYYYMMDD_HHMMSS_XXXXXXXXXXXX.mplog files
                var files = Directory.GetFiles(_logFolder, "MPSessionLog_*.mplog");

                // Files dated earlier than 14 days before today are removed.
                int deleteLogFileDate = int.Parse(DateTime.Now.AddDays(-14).ToString("yyyyMMdd"));
                foreach (var file in files)
                {
                    int logFileDate = int.Parse(Path.GetFileNameWithoutExtension(file).Split('_')[1]);
                    if (logFileDate < deleteLogFileDate)
                    {
                        // Old log file, delete it
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                            // Ignore errors
                        }
                    }
                }
            }
            catch
            {
                // Ignore errors
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, holding only entries not yet handed to a write.
        /// </summary>
        public IEnumerable<LogEntry> LogEntries
        {
            get
            {
                lock (_logEntries)
                {
                    return _logEntries.ToArray();
                }
            }
        }

        #region IDisposable_Members
        private bool disposedValue = false;
        /// <summary>
        /// Stops and releases the timer first so no auto save runs during the final save. The
        /// loaded-modules section is added only on an explicit Dispose, not from the finalizer.
        /// Runs at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                StopAutoUpdate();
                _autoSaveTimer?.Dispose();
                _autoSaveTimer = null;
                if (_initialised)
                {
                    SaveAllEntries();
                    if (disposing)
                        AddSystemInfoSection(LogMessageSystemInfo.LoadedModules);              //Closing application => write loaded modules to log file
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Still flushes pending entries if the object was never disposed.
        /// </summary>
        ~SessionLog()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
