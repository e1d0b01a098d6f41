using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// NEW Command Wrapper Class.
    /// </summary>
    public class NEW : Command
    {
        #region Command Functions

        /// <summary>
        /// Clears all programs from memory and creates a new program with the specified name (without extension).
        /// If the specified name already exists then this program becomes the editable program.
        /// If programName is blank then only the blank program is created.
        /// The program created is automatically selected for editing/further operations
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="programName">Name of the program to be selected.</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if succeeds else false</returns>
        public static bool Execute(CommandQueue commandQueue, string programName, ICommunicationsContext context)
        {
            // With channel mode on, the expected reply is "OK" alone; otherwise it must be "OK"
            // followed by CR-LF. A quote inside programName is not escaped and ends the quoted
            // name.
            return Execute(commandQueue, String.Format("NEW \"{0}\"", programName), commandQueue.mpeProtocol.channelMode == ChannelMode_t.on ? "OK" : "OK\r\n", context);
        }

        #endregion

    }

    /// <summary>
    /// [GET] DIR Command Wrapper Class.
    /// </summary>
    public class DIR : Command
    {
        #region DIR Modes

        /// <summary>
        /// Used to reserve DIR modes that may contain multiple variants or otherwise need to do complex parsing on a
        /// line-by-line basis (e.g. determine which variant of a directive format is in effect)
        /// </summary>
        public abstract class DirMode
        {
            public abstract string CommandString { get; }
            public abstract int MinNumFieldsExpected { get; }
            /// <summary>
            /// Implementations may index fields up to MinNumFieldsExpected-1 without checking the
            /// length, so callers must make sure there are at least that many fields first.
            /// </summary>
            public abstract void ParseLine(string[] fields,
                out string name, out int codeSize, out int compiledSize, out int autoRunProcess, out ProgramType_t programType, out bool isEditable, out bool isAutorun, out FieldsValidity mask);
        }

        /// <summary>
        /// Basic DIR command
        /// </summary>
        private class DirMode_Base : DirMode
        {
            private string _commandString;
            private int _minNumFieldsExpected;

            public DirMode_Base(string commandString, int minNumFieldsExpected)
            {
                this._commandString = commandString;
                this._minNumFieldsExpected = minNumFieldsExpected;
            }

            public override string CommandString { get { return this._commandString; } }
            public override int MinNumFieldsExpected { get { return this._minNumFieldsExpected; } }
            public override void ParseLine(string[] fields,
                out string name, out int codeSize, out int compiledSize, out int autoRunProcess, out ProgramType_t programType, out bool isEditable, out bool isAutorun, out FieldsValidity mask)
            {
                // The base mode never reports an autorun process number or a program type, so
                // those bits stay clear and the outputs keep their -1, invalid and false defaults.
                mask = FieldsValidity.Name | FieldsValidity.IsAutoRun;
                autoRunProcess = -1;
                programType = ProgramType_t.invalid;
                isEditable = false;

                // Trim removes the padding around the name.
                name = fields[0].Trim();

                int v = -1;
                if (Int32.TryParse(fields[1], out v))
                {
                    mask |= FieldsValidity.CodeSize;
                    codeSize = v;
                }
                else
                {
                    // -1 marks a size that could not be parsed, and the CodeSize bit stays clear
                    // in that case.
                    codeSize = -1;
                }

                if (Int32.TryParse(fields[2], out v))
                {
                    mask |= FieldsValidity.CompiledSize;
                    compiledSize = v;
                }
                else
                {
                    compiledSize = -1;
                }

                // Int32.Parse throws a FormatException on a non-numeric autorun field, whereas the
                // size fields fall back to -1.
                isAutorun = Int32.Parse(fields[3]) != 0;
            }
        }

        /// <summary>
        /// "Extended" variant of the basic DIR command. It's the same as the basic version, but it reports some additional information about each program.
        /// </summary>
        private class DirMode_Ex : DirMode_Base
        {
            public DirMode_Ex(string commandString, int minNumFieldsExpected) : base(commandString, minNumFieldsExpected) { }

            public override void ParseLine(string[] fields,
                out string name, out int codeSize, out int compiledSize, out int autoRunProcess, out ProgramType_t programType, out bool isEditable, out bool isAutorun, out FieldsValidity mask)
            {
                mask = FieldsValidity.Name | FieldsValidity.AutorunProcess;
                name = fields[0].Trim();

                int v = -1;
                if (Int32.TryParse(fields[1], out v))
                {
                    mask |= FieldsValidity.CodeSize;
                    codeSize = v;
                }
                else
                {
                    codeSize = -1;
                }

                if (Int32.TryParse(fields[2], out v))
                {
                    mask |= FieldsValidity.CompiledSize;
                    compiledSize = v;
                }
                else
                {
                    compiledSize = -1;
                }

                // Throws on a non-numeric field; autoRunProcess has no -1 fallback in this mode.
                autoRunProcess = Int32.Parse(fields[3]);

                // clamp program type to the known range
                if (fields.Length >= 5)
                {
                    int typeValue = Int32.Parse(fields[4]);
                    // Values of 26 or more collapse to 26, so a type number newer than
                    // ProgramType_t still gives a defined member; negative values are passed
                    // through unchanged.
                    programType = (ProgramType_t)(typeValue >= 26 ? 26 : typeValue);
                    mask |= FieldsValidity.ProgramType;
                }
                else
                {
                    programType = ProgramType_t.invalid;
                }

                if (fields.Length >= 6)
                {
                    int editableValue = Int32.Parse(fields[5]);
                    isEditable = editableValue != 0;
                    mask |= FieldsValidity.IsEditable;
                }
                else
                {
                    isEditable = false;
                }

                // A seventh field gives the autorun flag directly; without it, any autorun process
                // of 0 or more counts as autorun, and -1 means none.
                if (fields.Length > 6)
                {
                    int autorunValue = Int32.Parse(fields[6]);
                    isAutorun = autorunValue != 0;
                }
                else
                {
                    isAutorun = (autoRunProcess >= 0);
                }

                mask |= FieldsValidity.IsAutoRun;
            }
        }

        /// <summary>
        /// "Normal" DIR mode
        /// </summary>
        public static DirMode Normal = new DirMode_Base("DIR", 4);

        /// <summary>
        /// "Extended" DIR mode.
        /// </summary>
        public static DirMode Extended = new DirMode_Ex("DIR X", 5);

        /// <summary>
        /// "Flash" DIR mode
        /// </summary>
        public static DirMode FlashStick = new DirMode_Base("DIR F", 4);

        /// <summary>
        /// "SDCard" DIR mode
        /// </summary>
        public static DirMode SDCard = new DirMode_Base("DIR D", 4);

        /// <summary>
        /// "Extended autorun" DIR mode
        /// </summary>
        public static DirMode ExtendedAutoRun = new DirMode_Ex("DIR A", 6);

        /// <summary>
        /// "Configuration tool autorun" DIR mode
        /// </summary>
        public static DirMode ExtendedAutoRunMcConfig = new DirMode_Ex("DIR B", 6);

        /// <summary>
        /// "Hidden items" DIR mode
        /// </summary>
        public static DirMode Hidden = new DirMode_Ex("DIR S", 4);
        #endregion

        // DIR report fields bitmask
        public enum FieldsValidity
        {
            None = 0,
            Name = 1,
            CodeSize = 2,
            CompiledSize = 4,
            AutorunProcess = 8,
            ProgramType = 16,
            IsEditable = 32,
            IsAutoRun = 64,
            All = 255
        }

        /// <summary>
        /// DIR command wrapper. Use one of the above DirModes to describe which version of this command you would like to run.
        /// </summary>
        /// <param name="commandQueue">queueCommand queue</param>
        /// <param name="mode">DirMode appropriate to your firmware's capabilities</param>
        /// <param name="response">if successful, then response output variable is set whatever was returned from motion controller otherwise null</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if command executes else false</returns>
        public static bool Execute(CommandQueue commandQueue, DirMode mode, out string response, ICommunicationsContext context)
        {
            // Returns the raw text only; splitting it into lines and fields and calling
            // mode.ParseLine is left to the caller.
            return Execute(commandQueue, mode.CommandString, out response, context);
        }
    }

    /// <summary>
    /// [GET] LIST Command Wrapper Class.
    /// </summary>
    public class LIST : Command
    {
        #region Command Functions

        /// <summary>
        /// Lists all system parameter programs on the MC424.
        /// </summary>
        /// <param name="commandQueue">queue for to send the request</param>
        /// <param name="programName">Program name to retrieve</param>
        /// <param name="programContent">output parameter containing program content</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if command executes else false</returns>
        public static bool Execute(CommandQueue commandQueue, string programName, out string programContent, ICommunicationsContext context)
        {
            // The program name is added unquoted, so a name with spaces is sent as separate words.
            return (Command.Execute(commandQueue, String.Format("LIST {0}", programName), out programContent, context));
        }

        /// <summary>
        /// An overload of the basic function
        /// </summary>
        public static bool Execute(CommandQueue commandQueue, out string programContent, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "LIST", out programContent, context);
        }

        #endregion

    }

    /// <summary>
    /// [Process] Command Wrapper Classes
    /// </summary>
    public class ProcessCommand<T> : Command
    {
        #region Command Functions

        /// <summary>
        /// Executes a program, defined by name, at the specified process and interrupt slot for that process.
        /// </summary>
        /// <param name="commandQueue">queue command will be interfaced through</param>
        /// <param name="programName">Program to be executed. Name is the program name without extension.</param>
        /// <param name="processNumber">process to execute the program at. (valid 0 - 31)</param>
        /// <param name="interruptSlot">interrupt slot used by this execution. (valid 0 - 31)</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if program runs, false if fails</returns>
        public static bool Execute(CommandQueue commandQueue, string programName, int processNumber, int interruptSlot, ICommunicationsContext context)
        {
            // Sends for example RUN "MAIN",3,2. The name is quoted but not escaped, and process
            // and slot are not range-checked here.
            return Execute(commandQueue, String.Format("{0} \"{1}\",{2},{3}", typeof(T).Name, programName, processNumber, interruptSlot), CommandQueue.runErrorExpression, context);
        }

        /// <summary>
        /// Process is specified but interrupt slot is left as automatic.
        /// </summary>
        /// <param name="commandQueue">queue command will be interfaced through</param>
        /// <param name="programName">Program to be executed. Name is the program name without extension.</param>
        /// <param name="processNumber">process to execute the program at.</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if program runs, false if fails</returns>
        public static bool Execute(CommandQueue commandQueue, string programName, int processNumber, ICommunicationsContext context)
        {
            return Execute(commandQueue, String.Format("{0} \"{1}\",{2}", typeof(T).Name, programName, processNumber), CommandQueue.runErrorExpression, context);
        }

        /// <summary>
        /// Program no process is specified and allowed to setup using automaic mode.
        /// </summary>
        /// <param name="commandQueue">queue command will be interfaced through</param>
        /// <param name="programName">Program to be executed. Name is the program name without extension.</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if program runs, false if fails</returns>
        public static bool Execute(CommandQueue commandQueue, string programName, ICommunicationsContext context)
        {
            return Execute(commandQueue, String.Format("{0} \"{1}\"", typeof(T).Name, programName), CommandQueue.runErrorExpression, context);
        }

        /// <summary>
        /// Executes the currently selected program.
        /// </summary>
        /// <param name="commandQueue">queue command will be interfaced through</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if program runs, false if fails</returns>
        public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Sends only the bare keyword, with no reply pattern to check against, unlike the
            // overloads above that pass runErrorExpression.
            return Command.Execute(commandQueue, typeof(T).Name, context);
        }

        #endregion
    }

    /// <summary>
    /// RUN Command Wrapper Class.
    /// </summary>
    public class RUN : ProcessCommand<RUN> { };

    /// <summary>
    /// STOP Command Wrapper Class.
    /// </summary>
    public class STOP : ProcessCommand<STOP> { };

    /// <summary>
    /// TRON Command Wrapper Class.
    /// </summary>
    public class TRON : ProcessCommand<TRON> { };

    /// <summary> 
    /// STEPLINE Command Wrapper Class.
    /// </summary>
    public class STEPLINE : ProcessCommand<STEPLINE> { };

    /// <summary>
    /// SETLINE() Command Wrapper Class.
    /// </summary>
    public class SETLINE : Command
    {
        #region Command Functions

        /// <summary>
        /// Sets the next line of process to any value.
        /// Can be used to alter program flow.
        /// Using SETLINE to change the next line to a line within a subroutine that is active 
        /// will result in an error if the subroutine contains a RETURN. 
        /// Use RETURN CLEAR instead no matter what the program flow was.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="process">Process number (valid: 0 – 31)</param>
        /// <param name="line">Line reference (integer, i.e. 1)</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if function is performed else false</returns>
        public static bool ExecuteSetNextLine(CommandQueue commandQueue, int process, int line, ICommunicationsContext context)
        {
            // The comma is followed by a space here, unlike the "name",n form used by the run
            // commands.
            return Execute(commandQueue, String.Format("SETLINE {0}, {1}", process, line), context);
        }

        /// <summary>
        /// When the specified MinoLin program is next run, it will start at the specified Line 
        /// number, and an error will be raised when the startline is
        /// occupied by another process.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="programName">Program name to retrieve line from</param>
        /// <param name="line">Line reference (1)</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if function is performed else false</returns>
        public static bool ExecuteStartFromLine(CommandQueue commandQueue, string programName, int line, ICommunicationsContext context)
        {
            // The quoted name tells the controller this is the start-line form rather than the
            // process-number form used above.
            return Execute(commandQueue, String.Format("SETLINE \"{0}\", {1}", programName, line), context);
        }
        #endregion
    }

    /// <summary>
    /// STEPINTO Command Wrapper Class.
    /// </summary>
    public class STEPINTO : ProcessCommand<STEPINTO> { };

    /// <summary>
    /// TROFF Command Wrapper Class.
    /// </summary>
    public class TROFF : ProcessCommand<TROFF> { };

    /// <summary>
    /// SELECT Command Wrapper Class.
    /// </summary>
    public class SELECT : Command
    {
        #region Command Functions

        /// <summary>
        /// Selects a program for editing and makes all other programs non editable.
        /// </summary>
        /// <param name="commandQueue">queue command will be interfaced through</param>
        /// <param name="programName">Name of the script for editing</param>
        /// <param name="programType">Type of script to be type MinoLin or VM</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if program is selected else false</returns>
        public static bool Execute(CommandQueue commandQueue, string programName, ProgramType_t programType, ICommunicationsContext context)
        {
            // Success depends on the reply "<name> selected" using the name as given, so a name
            // the controller reports in a different case or form will count as a failure.
            return Execute(commandQueue, String.Format("SELECT \"{0}\",{1}", programName, ((int)programType).ToString()), String.Format("{0} selected", programName), context);
        }

        /// <summary>
        /// An overload of the basic function. Will select a script of type MinoLin
        /// </summary>
        public static bool Execute(CommandQueue commandQueue, string programName, ICommunicationsContext context)
        {
            // No type number is sent, so whatever type the controller applies by default is used.
            return Execute(commandQueue, String.Format("SELECT \"{0}\"", programName), String.Format("{0} selected", programName), context);
        }

        #endregion
    }
}
