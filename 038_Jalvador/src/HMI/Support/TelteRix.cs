/*
 * Static logger that filters messages by a subsystem bit mask or a verbosity level and collapses
 * consecutive identical messages into a repeat count. Messages that pass go to the debug output, a
 * console allocated on first use, or an optional stream, as Mode selects. Every public WriteLine
 * overload funnels into WriteLine(int, string, object[]), which formats, deduplicates under locker
 * and calls InternalWriteLine; verbosity overloads check Level first and then log under
 * LOGGING_OFF.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace Jalvador.HMI.Support
{
    public static class TelteRix
    {
        #region LOG DEFINITIONS
        public const int LOGGING_OFF = 0;
        public const int LOG_COMMS = 1;
        public const int LOG_ZIP = 2;
        public const int LOG_TGD = 4;
        public const int LOG_EXCEPTION = 4;
        public const int LOG_SETUP = 8;
        public const int LOG_POLLING = 16;
        public const int LOG_UIFOCUS = 32;
        public const int LOG_ALL = -1;

        /// <summary>
        /// Bit mask of enabled subsystems; at its default of zero only LOGGING_OFF messages get
        /// through, because 0 &amp; mask is always 0.
        /// </summary>
        public static int LogSubsystem = 0;
        public static LoggingMode Mode = LoggingMode.DebugOutput;

        /// <summary>
        /// How much the client writes, across subsystems: errors only, or every step as well
        /// (this build's own values).
        /// </summary>
        public enum Verbosity
        {
            ERROR = 1,  // this build's own value
            FULL = 4    // this build's own value
        }

        /// <summary>
        /// The style parser's name for the debugging detail: written at FULL verbosity.
        /// </summary>
        public enum LogSeverity
        {
            Debug = (int)Verbosity.FULL
        }

        /// <summary>
        /// Messages of this verbosity or a lower one are written; by default errors only.
        /// </summary>
        public static Verbosity Level = Verbosity.ERROR;

        #endregion

        #region Logging
        /// <summary>
        /// Deduplication state, guarded by locker: the last written text and how many identical
        /// copies have been dropped since.
        /// </summary>
        private static string last_log_message = string.Empty;
        private static uint last_log_message_repeat_count = 0;
        private static object locker = new object();
        /// <summary>
        /// Cleared on the first console write so the console is allocated only once.
        /// </summary>
        private static bool allocConsole = true;
        private static void InternalWriteLine(int subsystem, string message)
        {
            // A message passes only when every bit of its subsystem is enabled: with LogSubsystem
            // = 3, subsystem 2 passes (2 & 3 = 2) but 8 fails (8 & 3 = 0), and LOGGING_OFF always
            // passes.
            if ((subsystem & LogSubsystem) != subsystem)
                return;

            //write out to debug output
            if ((Mode & LoggingMode.DebugOutput) == LoggingMode.DebugOutput)
                Debug.WriteLine(message);

            //write out to debug console
            if ((Mode & LoggingMode.Console) == LoggingMode.Console)
            {                
                if (allocConsole)
                {
                    allocConsole = false;
                    Win32.AllocConsole();
                    // Under a debugger standard output may point away from the new console, so it
                    // is reset to STD_DEFAULT_OUTPUT_HANDLE and Console gets an auto-flushing
                    // writer on it.
                    if (Debugger.IsAttached && Win32.GetStdHandle(Win32.STD_OUTPUT_HANDLE) != Win32.STD_DEFAULT_OUTPUT_HANDLE)
                    {
                        Win32.SetStdHandle(Win32.STD_OUTPUT_HANDLE, Win32.STD_DEFAULT_OUTPUT_HANDLE);
                        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush=true });
                    }
                }
                Console.WriteLine(message);
            }

            //write out to file
            lock (locker)
            {
                // Each message is written as UTF-8 followed by CRLF; write errors are swallowed so
                // a failing stream does not throw into the caller.
                if (_outStream != null)
                    try
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(message);
                        _outStream.Write(bytes, 0, bytes.Length);
                        _outStream.Write(eol, 0, eol.Length);
                    }
                    catch (Exception)
                    {
                    }
            }
        }
        public static void WriteLine(int subsystem, string format, params object[] arg0)
        {
            // Same filter as InternalWriteLine, checked first so rejected messages are neither
            // formatted nor counted as repeats.
            if ((subsystem & LogSubsystem) != subsystem)
                return;

            try
            {
                lock (locker)
                {
                    // Without arguments the format is used verbatim, so braces in a plain message
                    // are not parsed.
                    var s = arg0 == null || arg0.Length == 0 ? format : string.Format(format, arg0);
                    // Example: A, A, A, B writes A and counts 2 repeats; when B arrives it writes
                    // "Last message repeated 2 times" and then B. A trailing run is reported only
                    // once a different message follows.
                    if (last_log_message == s)
                        ++last_log_message_repeat_count;
                    else
                    {
                        if (last_log_message_repeat_count > 0)
                        {
                            InternalWriteLine(LOGGING_OFF, string.Format("Last message repeated {0} times", last_log_message_repeat_count));
                            last_log_message_repeat_count = 0;
                        }
                        InternalWriteLine(subsystem, s);
                        last_log_message = s;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public static void WriteLine(int subsystem, Exception e)
        {
            while (e != null)
            {
                // Each exception in the inner chain is logged as its own message, outermost first.
                WriteLine(subsystem, "{0}\n{1}", e.Message, e.StackTrace);
                e = e.InnerException;
            }
        }
        public static void WriteLine(Verbosity verbosity, string format, params object[] arg0)
        {
            // Verbosity gating replaces the subsystem mask: with Level = ERROR, a FULL message
            // fails 4 <= 1 and is dropped.
            if (IsLogging(verbosity))
                WriteLine(LOGGING_OFF, format, arg0);
        }
        public static void WriteLine(LogLevel level, string format, params object[] arg0)
        {
            WriteLine((Verbosity)level, format, arg0);
        }
        public static void WriteLine(JalvadorLogFlags level, string format, params object[] arg0)
        {
            WriteLine((Verbosity)level, format, arg0);
        }
        public static void WriteLine(string format, params object[] arg0)
        {
            WriteLine(LOGGING_OFF, format, arg0);
        }
        public static void WriteLine(Exception e)
        {
            WriteLine(LOGGING_OFF, e);
        }
        private static byte[] eol = Encoding.UTF8.GetBytes("\r\n");
        public static Stream OutStream
        {
            get { return _outStream; }
            // Locked so a swap cannot interleave with a write; the previous stream is not closed
            // here.
            set { lock (locker) _outStream = value; }
        }
        private static Stream _outStream = null;

        [Flags]
        public enum LoggingMode : byte
        {
            None=0,
            DebugOutput=1,
            Console=2
        }

        #endregion

        /// <summary>
        /// True only when all requested bits are enabled: zero is always true, and LOG_ALL only
        /// when LogSubsystem is -1.
        /// </summary>
        public static bool IsLogging(int subsystem)
        {
            return (LogSubsystem & subsystem) == subsystem;
        }

        /// <summary>
        /// The other level names share Verbosity's scale: a level is written when it is not above
        /// Level.
        /// </summary>
        public static bool IsLogging(Verbosity verbosity)
        {
            return verbosity <= Level;
        }
        public static bool IsLogging(LogSeverity severity)
        {
            return IsLogging((Verbosity)severity);
        }
        public static bool IsLogging(LogLevel level)
        {
            return IsLogging((Verbosity)level);
        }
        public static bool IsLogging(JalvadorLogFlags level)
        {
            return IsLogging((Verbosity)level);
        }
        public static bool IsLogging(LogFlags level)
        {
            return IsLogging((Verbosity)level);
        }
    }
}
