/*
 * Reads the controller's process table and turns each reply line into a ProcessEntry. Execute
 * sends PROCESS, and ExecuteExtended sends the command chosen by an ExtendedMode object (X, X1 or
 * X2); both split the reply into lines. When the queue's protocol has channel mode on, lines are
 * comma-separated numeric records. Execute matches these with lineParser, while ExecuteExtended
 * hands each one to the mode's ParseLine, which returns null for unusable lines. Otherwise both
 * use ParseChannel0Response, which reads space-separated text with status words, so the extended
 * fields keep their defaults. The parsing helpers in ExtendedMode replace unreadable fields with
 * fallback values instead of failing.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    public class PROCESS : Command
    {
        #region " Inner Classes "
        /// <summary>
        /// One row of the process table. Its properties can only be set by the constructors, except
        /// programLineNumber.
        /// </summary>
        public class ProcessEntry
        {
            #region " Enums "
            /// <summary>
            /// Reply status codes are cast straight to this enum, so members 0 to 9 must keep their
            /// numbers; Stopped is a second name for 0.
            /// </summary>
            public enum ProcessStatus
            {
                STOPPED = 0,
                RUNNING = 1,
                STEPPING = 2,
                PAUSED = 3,
                PAUSING = 4,
                ABORT = 5,
                SUSPEND = 6,
                SUSPENDED = 7,
                SLEEPING = 8,
                Errorstopped = 9,
                Stopped = STOPPED,
                // states the process viewer names; the reply gives no code for them
                ATTACH_STEP_OUT = 10,   // this build's own value
                EXCEPTION_THROWN = 11,  // this build's own value
                HALT = 12               // this build's own value
            }

            /// <summary>
            /// ExtendedMode.ParseProcessType produces only PROCESS_UNKNOWN, PROCESS_SYS,
            /// PROCESS_BASIC and PROCESS_IEC.
            /// </summary>
            public enum ProcessType
            {
                PROCESS_UNKNOWN = 0,
                PROCESS_SYS = 1,
                PROCESS_BASIC = 2,
                PROCESS_IEC = 3,
                SYSTEM_OPTIONAL = 4     // this build's own value (an optional firmware process; the reply gives no text for it)
            }

            /// <summary>
            /// Stored as a byte; DebugInfo and X are second names equal to MODULE_NAME and
            /// CPU_TIME_AND_PERCENTAGE.
            /// </summary>
            public enum ExtendedProperty : byte
            {
                NONE = 0,
                CPU_TIME_AND_PERCENTAGE = 1,
                CPU_TIME_PERCENTAGE_AND_CORE = 2,
                MODULE_NAME = 3,
                DebugInfo = MODULE_NAME,
                X = CPU_TIME_AND_PERCENTAGE,
            }
            #endregion " Enums "

            #region " Properties, Constants, Members "

            public int processNumber { get; private set; }
            public ProcessStatus processStatus { get; private set; }
            public string programName { get; private set; }
            /// <summary>
            /// Unlike the other members, this is a writable public field, so any holder of the
            /// entry can change it.
            /// </summary>
            public int programLineNumber;
            public TimeSpan processTime { get; private set; }
            public float processPercent { get; private set; }
            public ProcessType processType { get; private set; }
            public int core { get; private set; }
            public string moduleName { get; private set; }

            #endregion " Properties, Constants, Members "

            #region " Constructors "
            /// <summary>
            /// For replies that carry no timing: processTime starts at zero and processPercent at
            /// 0.
            /// </summary>
            public ProcessEntry(int processNumber, ProcessStatus processStatus, string programName, int programLineNumber, ProcessType processType, int core, string moduleName)
            {
                this.processNumber = processNumber;
                this.processStatus = processStatus;
                this.programName = programName;
                this.programLineNumber = programLineNumber;
                this.processTime = new TimeSpan(0, 0, 0, 0, 0);
                this.processPercent = 0;
                this.processType = processType;
                this.core = core;
                this.moduleName = moduleName;
            }

            public ProcessEntry(int processNumber, ProcessStatus processStatus, string programName, int programLineNumber, TimeSpan processTime, float processPercent, ProcessType processType, int core, string moduleName)
            {
                this.processNumber = processNumber;
                this.processStatus = processStatus;
                this.programName = programName;
                this.programLineNumber = programLineNumber;
                this.processTime = processTime;
                this.processPercent = processPercent;
                this.processType = processType;
                this.core = core;
                this.moduleName = moduleName;
            }

            /// <summary>
            /// Every member is a value type or a string, so the copy shares nothing mutable with p.
            /// </summary>
            public ProcessEntry(ProcessEntry p)
            {
                this.processNumber = p.processNumber;
                this.processStatus = p.processStatus;
                this.programName = p.programName;
                this.programLineNumber = p.programLineNumber;
                this.processTime = p.processTime;
                this.processPercent = p.processPercent;
                this.processType = p.processType;
                this.core = p.core;
                this.moduleName = p.moduleName;
            }
            #endregion " Constructors "
        }

        /// <summary>
        /// Parses the X format and supplies the shared field parsers; the X1 and X2 subclasses
        /// override only the command text and the number of fields they require.
        /// </summary>
        public class ExtendedMode
        {
            /// <summary>
            /// Exact, case-sensitive match: "iec" or any other text gives PROCESS_UNKNOWN.
            /// </summary>
            protected static ProcessEntry.ProcessType ParseProcessType(string field)
            {
                ProcessEntry.ProcessType processType = ProcessEntry.ProcessType.PROCESS_UNKNOWN;
                switch (field)
                {
                    case "IEC":
                        processType = ProcessEntry.ProcessType.PROCESS_IEC;
                        break;
                    case "BASIC":
                        processType = ProcessEntry.ProcessType.PROCESS_BASIC;
                        break;
                    case "SYS":
                        processType = ProcessEntry.ProcessType.PROCESS_SYS;
                        break;
                }
                return processType;
            }

            /// <summary>
            /// Unparseable text gives -1, and values below -1 are raised to it, so "-7" becomes -1
            /// while "2" stays 2.
            /// </summary>
            protected static int ParseCoreInfo(string field)
            {
                try
                {
                    return Math.Max(-1,int.Parse(field));
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            /// <summary>
            /// Clamps to 0..100 and parses invariant-culture numbers, so "150.5" gives 100 and "-3"
            /// gives 0; text that does not parse counts as 100.
            /// </summary>
            protected static float ParsePercentageInfo(string field)
            {
                try
                {
                    return Math.Min(100.0f,Math.Max(0.0f,float.Parse(field, CultureInfo.InvariantCulture)));
                }
                catch (Exception)
                {
                    return 100.0f;
                }

            }

            /// <summary>
            /// Invariant-culture text such as "00:00:01.5" gives 1.5 seconds; unparseable text
            /// gives TimeSpan.MinValue rather than zero.
            /// </summary>
            protected static TimeSpan ParseTimeInfo(string field)
            {
                try
                {
                    return TimeSpan.Parse(field, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return TimeSpan.MinValue;
                }

            }

            /// <summary>
            /// Unparseable text gives -1.
            /// </summary>
            protected static int ParseLineInfo(string field)
            {
                try
                {
                    return int.Parse(field);
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            /// <summary>
            /// Like ParseLineInfo, unparseable text gives -1.
            /// </summary>
            protected static int ParseProcessInfo(string field)
            {
                try
                {
                    return int.Parse(field);
                }
                catch (Exception)
                {                    
                    return -1;
                }
            }

            /// <summary>
            /// A parsed integer is cast without a range check, so a code with no member stays a
            /// bare number; text that does not parse maps to ABORT.
            /// </summary>
            protected static ProcessEntry.ProcessStatus ParseStatusInfo(string field)
            {
                try
                {
                    return (ProcessEntry.ProcessStatus) int.Parse(field);
                }
                catch (Exception)
                {
                    return ProcessEntry.ProcessStatus.ABORT;
                }
            }


            /// <summary>
            /// The command text that ExecuteExtended sends for this mode.
            /// </summary>
            public virtual string FormatCommandLine()
            {
                return "PROCESS X";
            }

            /// <summary>
            /// Fields come from splitting on commas with empty entries removed, so an empty field
            /// shifts the ones after it. At least seven fields are needed: number, status, name,
            /// line, time, percent and type. Core is set to -1 and the module name to the program
            /// name. Fewer fields, or an exception, give null.
            /// </summary>
            public virtual ProcessEntry ParseLine(string line)
            {
                var lineFields = line.Split(CommandData.split_ch_comma, StringSplitOptions.RemoveEmptyEntries);
                if (lineFields.Count() >= 7)
                {
                    try
                    { return new ProcessEntry(ParseProcessInfo(lineFields[0]), ParseStatusInfo(lineFields[1]), lineFields[2], ParseLineInfo(lineFields[3]), ParseTimeInfo(lineFields[4]), ParsePercentageInfo(lineFields[5]), ParseProcessType(lineFields[6]), -1, lineFields[2]);}
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same layout as X, plus an eighth field holding the core number.
        /// </summary>
        private class ExtendedMode_X1 : ExtendedMode
        {
            public override string FormatCommandLine()
            {
                return "PROCESS X1";
            }

            public override ProcessEntry ParseLine(string line)
            {
                var lineFields = line.Split(CommandData.split_ch_comma, StringSplitOptions.RemoveEmptyEntries);
                if (lineFields.Count() >= 8)
                {
                    try 
                    { return new ProcessEntry(ParseProcessInfo(lineFields[0]), ParseStatusInfo(lineFields[1]), lineFields[2], ParseLineInfo(lineFields[3]), ParseTimeInfo(lineFields[4]), ParsePercentageInfo(lineFields[5]), ParseProcessType(lineFields[6]), ParseCoreInfo(lineFields[7]), lineFields[2]);}
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }

                return null;
            }
        }

        private class ExtendedMode_X2 : ExtendedMode
        {
            public override string FormatCommandLine()
            {
                return "PROCESS X2";
            }

            public override ProcessEntry ParseLine(string line)
            {
                var lineFields = line.Split(CommandData.split_ch_comma, StringSplitOptions.RemoveEmptyEntries);
                int numFields = lineFields.Count();
                // Without a ninth field, the module name falls back to the program name, as in X
                // and X1.
                if (numFields >= 8)
                {
                    try
                    { return new ProcessEntry(ParseProcessInfo(lineFields[0]), ParseStatusInfo(lineFields[1]), lineFields[2], ParseLineInfo(lineFields[3]), ParseTimeInfo(lineFields[4]), ParsePercentageInfo(lineFields[5]), ParseProcessType(lineFields[6]), ParseCoreInfo(lineFields[7]), numFields >= 9 ? lineFields[8] : lineFields[2]);}
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Shared mode instances passed to ExecuteExtended; the X1 and X2 classes are private, so
        /// callers outside PROCESS reach those formats only through these fields.
        /// </summary>
        public static ExtendedMode X = new ExtendedMode();
        public static ExtendedMode X1 = new ExtendedMode_X1();
        public static ExtendedMode X2 = new ExtendedMode_X2();

        #endregion " Inner Classes "

        #region " Channel 0 Version "
        /// <summary>
        /// Keeps only lines with seven or eight space-separated tokens whose first token is an
        /// integer, which skips headers and other text. Token 2 is the status word and token 3 the
        /// program name. In eight-token rows token 4 is the line number; token 1 is not read.
        /// </summary>
        private static void ParseChannel0Response(string[] lines, ref List<ProcessEntry> processList)
        {
            foreach (string line in lines)
            {
                string[] values = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Count() == 7 || values.Count() == 8)
                {
                    int processNumber;
                    if (int.TryParse(values[0], out processNumber))
                    {
                        // Unrecognised status words fall back to STOPPED; any word beginning with
                        // Sleep counts as SLEEPING.
                        ProcessEntry.ProcessStatus processStatus = ProcessEntry.ProcessStatus.STOPPED;
                        if (values[2].Equals("Run")) processStatus = ProcessEntry.ProcessStatus.RUNNING;
                        else if (values[2].Equals("Paused")) processStatus = ProcessEntry.ProcessStatus.PAUSED;
                        else if (values[2].Equals("Suspend")) processStatus = ProcessEntry.ProcessStatus.SUSPENDED;
                        else if (values[2].StartsWith("Sleep")) processStatus = ProcessEntry.ProcessStatus.SLEEPING;
                        else if (values[2].Equals("Halting")) processStatus = ProcessEntry.ProcessStatus.ABORT;

                        // Channel-0 rows carry no type, core or module, so these get
                        // PROCESS_UNKNOWN, -1 and the program name. A non-numeric line token in an
                        // eight-token row makes int.Parse throw out of the caller.
                        processList.Add(new ProcessEntry(
                            processNumber,
                            processStatus,
                            values[3],
                            values.Count() == 7 ? 0 : int.Parse(values[4]),
                            ProcessEntry.ProcessType.PROCESS_UNKNOWN,
                            -1,
                            values[3]));
                    }
                }
            }
        }
        #endregion " Channel 0 Version "
        #region " Controller Commands "
        /// <summary>
        /// processList is null only when the command fails; on success it is a new list, possibly
        /// empty.
        /// </summary>
        public static bool Execute(CommandQueue commandQueue, out List<ProcessEntry> processList, ICommunicationsContext context)
        {
            string response;

            if (Execute(commandQueue, "PROCESS", out response, context))
            {
                processList = new List<ProcessEntry>();

                string[] lines = response.Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries);

                // The channel mode of the queue's protocol decides which reply layout is expected.
                if (commandQueue.mpeProtocol.channelMode == ChannelMode_t.on)
                {
                    foreach (string line in lines)
                    {
                        if (lineParser.IsMatch(line))
                        {
                            GroupCollection items = lineParser.Match(line).Groups;

                            // The status code is cast as in ParseStatusInfo, and the program name
                            // doubles as the module name.
                            processList.Add(new ProcessEntry(
                                int.Parse(items["processNumber"].ToString()),
                                (ProcessEntry.ProcessStatus)int.Parse(items["processStatus"].ToString()),
                                items["programName"].ToString(),
                                int.Parse(items["programLine"].ToString()),
                                ProcessEntry.ProcessType.PROCESS_UNKNOWN,
                                -1,
                                items["programName"].ToString()));
                        }
                    }                    
                }
                else
                {
                    ParseChannel0Response(lines, ref processList);
                }

                return true;
            }
            else
            {
                processList = null;
                return false;
            }
        }

        /// <summary>
        /// Like Execute, but the command text and line parser come from mode, which must not be
        /// null; for channel-0 replies mode is ignored and the plain parser is used.
        /// </summary>
        public static bool ExecuteExtended(CommandQueue commandQueue, out List<ProcessEntry> processList, ICommunicationsContext context, ExtendedMode mode)
        {
            string response;
            if (Execute(commandQueue, mode.FormatCommandLine(), out response, context))
            {
                processList = new List<ProcessEntry>();

                var lines = response.Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries);
                if (commandQueue.mpeProtocol.channelMode == ChannelMode_t.on)
                {
                    foreach (var line in lines)
                    {
                        var entry = mode.ParseLine(line);
                        if (entry != null)
                        {
                            processList.Add(entry);
                        }
                    }
                }
                else
                {
                    ParseChannel0Response(lines, ref processList);
                }

                return true;
            }

            processList = null;
            return false;
        }

        #endregion " Controller Commands "
        #region " Text Formatting Parsers "
        /// <summary>
        /// Not anchored, so a match may sit inside a longer line; ExplicitCapture keeps only the
        /// named groups.
        /// </summary>
        private static Regex lineParser = new Regex("(?<processNumber>[0-9]+),(?<processStatus>[0-9]+),(?<programName>.+),(?<programLine>-?[0-9]+)",
            RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        #endregion
    }
}
