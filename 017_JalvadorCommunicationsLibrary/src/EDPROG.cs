/*
 * Builds the short command strings of a controller's program editor and variable listing, sends
 * each one through Command.Execute on the given CommandQueue, and turns the text replies into
 * integers, flags or VariableEntry lists. Commands that start with "!" name a program in their
 * first field, while those that start with "&" carry no name and act on the selected program, so
 * most operations come as a pair of overloads. Variable listings come in two reply formats: the
 * "v" form, parsed by ParseProgramVariables, and the richer "u" form, parsed by
 * ParseProgramVariables_U, which also fills extended_type and declaration_type. After a "v"
 * listing, FillExtendedTypes can send "&w" and write extended types into the same entries in
 * place. When the send fails, the methods that parse a reply return false and leave 0, false, -1
 * or null in their out values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    public class EDPROG : Command
    {
        /// <summary>
        /// Execute replace a single line of a program with a new line.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="lineIn">The line in.</param>
        /// <param name="lineOut">The line out.</param>
        /// <param name="context">Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteReplaceLine(CommandQueue commandQueue, string programName, int lineNumber, string lineIn, out string lineOut, ICommunicationsContext context)
        {
            // Sends "!name,line r,text" with no separator before the r, so programName "MAIN",
            // lineNumber 5 and lineIn "A=1" give "!MAIN,5r,A=1". lineIn goes in verbatim after the
            // last comma, and this method does no parsing of the reply: lineOut is whatever
            // Command.Execute hands back.
            return Command.Execute(commandQueue, string.Format("!{0},{1}r,{2}", programName, lineNumber.ToString(), lineIn), out lineOut, context);
        }
        /// <summary>
        /// Execute replace a single line in the selected program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="lineIn">The line in.</param>
        /// <param name="lineOut">The line out.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteReplaceLine(CommandQueue commandQueue, int lineNumber, string lineIn, out string lineOut, ICommunicationsContext context)
        {
            // Same command as the named overload but with "&" and no program field: lineNumber 5
            // and lineIn "A=1" give "&5r,A=1".
            return Command.Execute(commandQueue, string.Format("&{0}r,{1}", lineNumber.ToString(), lineIn), out lineOut, context);
        }

        /// <summary>
        /// Execute insert a single line into a program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="lineIn">The line in.</param>
        /// <param name="lineOut">The line out.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteInsertLine(CommandQueue commandQueue, string programName, int lineNumber, string lineIn, out string lineOut, ICommunicationsContext context)
        {
            // Insert uses the letter i in place of r and is otherwise built exactly as the replace
            // command, e.g. "!MAIN,5i,A=1".
            return Command.Execute(commandQueue, string.Format("!{0},{1}i,{2}", programName, lineNumber.ToString(), lineIn), out lineOut, context);
        }
        /// <summary>
        /// Execute insert a single line into the selected program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="lineIn">The line in.</param>
        /// <param name="lineOut">The line out.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteInsertLine(CommandQueue commandQueue, int lineNumber, string lineIn, out string lineOut, ICommunicationsContext context)
        {
            // Selected-program form of the insert, e.g. "&5i,A=1".
            return Command.Execute(commandQueue, string.Format("&{0}i,{1}", lineNumber.ToString(), lineIn), out lineOut, context);
        }
        
        /// <summary>
        /// Sends "&amp;k" and reads the whole reply as a decimal integer; there is no named-program
        /// form of this request.
        /// </summary>
        public static bool ExecuteGetSystemChecksum(CommandQueue commandQueue, out int checksum, ICommunicationsContext context)
        {
            // Assigned before the send because an out parameter must be set on every path, and so
            // that a failed call reports 0.
            checksum = 0;
            if (!Command.Execute(commandQueue, "&k", out string strOut, context))
            {
                return false;
            }
            try
            {
                checksum = Int32.Parse(strOut);
            }
            catch
            {
                // Any parse exception (empty reply, non-digits, a value beyond the Int32 range) is
                // swallowed and reported only as false, with checksum still 0; no message is
                // raised, unlike in the line-count readers.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Execute get checksum for an ED/PROG.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="checksum">The checksum.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteGetProgramChecksum(CommandQueue commandQueue, string programName, out string checksum, ICommunicationsContext context)
        {
            // Unlike the system checksum, the program checksum is passed back as the raw reply
            // string with no numeric parsing; the request is e.g. "!MAIN,z".
            return Command.Execute(commandQueue, string.Format("!{0},z", programName), out checksum, context);
        }
        /// <summary>
        /// Execute get checksum for the selected ED/PROG.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="checksum">The checksum.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteGetProgramChecksum(CommandQueue commandQueue, out string checksum, ICommunicationsContext context)
        {
            // Selected-program form, sent as "&z"; the reply string is returned as it comes.
            return Command.Execute(commandQueue, "&z", out checksum, context);
        }

        /// <summary>
        /// Execute get line count of the selected ED/PROG.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="lines">The lines.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteGetProgramLineCount(CommandQueue commandQueue, string programName, out int lines, ICommunicationsContext context)
        {
            // Reset first so that a failed send and an unparsable reply both leave 0, which a
            // caller can tell apart from an empty program only by the return value.
            lines = 0;
            // Sends e.g. "!MAIN,n" and expects the reply to be just the line count in decimal.
            if (!Command.Execute(commandQueue, string.Format("!{0},n", programName), out string strOut, context))
            {
                return false;
            }
            try
            {
                lines = Int32.Parse(strOut);
            }
            catch (Exception err)
            {
                // The parse error text is passed on through the queue's message event before
                // returning false, so listeners see the failure even though lines stays 0.
                commandQueue.RaiseJalvadorMessageEvent(err.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Execute get line count of the selected ED/PROG.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="lines">The lines.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteGetProgramLineCount(CommandQueue commandQueue, out int lines, ICommunicationsContext context)
        {
            lines = 0;
            // Same request as the named overload, sent as "&n", with the same parse and error
            // handling.
            if (!Command.Execute(commandQueue, "&n", out string strOut, context))
            {
                return false;
            }
            try
            {
                lines = Int32.Parse(strOut);
            }
            catch (Exception err)
            {
                commandQueue.RaiseJalvadorMessageEvent(err.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Execute get a line of code from a ED/PROG controller program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="line">The line.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteListLine(CommandQueue commandQueue, string programName, int lineNumber, out string line, ICommunicationsContext context)
        {
            // A single line number lists one line, e.g. "!MAIN,12l"; here the int is formatted
            // directly by string.Format rather than through ToString, which gives the same digits.
            return Command.Execute(commandQueue, string.Format("!{0},{1}l", programName, lineNumber), out line, context);
        }

        /// <summary>
        /// Execute get a line of code from a selected ED/PROG controller program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="line">The line.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteListLine(CommandQueue commandQueue, int lineNumber, out string line, ICommunicationsContext context)
        {
            // Selected-program form, e.g. "&12l".
            return Command.Execute(commandQueue, string.Format("&{0}l", lineNumber), out line, context);
        }

        /// <summary>
        /// Execute list a block of code from a ED/PROG controller program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="fromLine">From line.</param>
        /// <param name="toLine">To line.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns></returns>
        public static bool ExecuteListBlock(CommandQueue commandQueue, string programName, int fromLine, int toLine, ICommunicationsContext context)
        {
            // Range form of the list command: fromLine 3 and toLine 7 give "!MAIN,3,7l". This
            // Command.Execute overload has no output parameter, so no listed text comes back to
            // the caller from here; only success is reported.
            return Command.Execute(commandQueue, string.Format("!{0},{1},{2}l", programName, fromLine, toLine), context);
        }

        /// <summary>
        /// Selected-program block listing, sent as e.g. "&amp;3,7l"; like the named form it reports
        /// only success.
        /// </summary>
        public static bool ExecuteListBlock(CommandQueue commandQueue, int fromLine, int toLine, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("&{0},{1}l", fromLine, toLine), context);
        }

        /// <summary>
        /// Execute delete a line from a ED/PROG controller program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteDeleteLine(CommandQueue commandQueue, string programName, int lineNumber, ICommunicationsContext context)
        {
            // Deletes one line, e.g. "!MAIN,4d"; no reply text is collected.
            return Command.Execute(commandQueue, string.Format("!{0},{1}d", programName, lineNumber.ToString()), context);
        }

        /// <summary>
        /// Execute delete a line from a selected ED/PROG controller program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteDeleteLine(CommandQueue commandQueue, int lineNumber, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("&{0}d", lineNumber.ToString()), context);
        }

        /// <summary>
        /// Execute delete a block of code from a ED/PROG controller program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="startLineNumber">The start line number.</param>
        /// <param name="endLineNumber">The end line number.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteDeleteLine(CommandQueue commandQueue, string programName, int startLineNumber, int endLineNumber, ICommunicationsContext context)
        {
            // The range delete sends both bounds, so 4 and 9 give "!MAIN,4,9d"; the bounds go
            // through in the order given, with no check here.
            return Command.Execute(commandQueue, string.Format("!{0},{1},{2}d", programName, startLineNumber.ToString(), endLineNumber.ToString()), context);
        }

        /// <summary>
        /// Execute delete a block of code from a ED/PROG controller program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="startLineNumber">The start line number.</param>
        /// <param name="endLineNumber">The end line number.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteDeleteLine(CommandQueue commandQueue, int startLineNumber, int endLineNumber, ICommunicationsContext context)
        {
            // Selected-program range delete, e.g. "&4,9d".
            return Command.Execute(commandQueue, string.Format("&{0},{1}d", startLineNumber.ToString(), endLineNumber.ToString()), context);
        }

        /// <summary>
        /// Sends "&amp;q" and maps the integer reply to a flag: 0 means not corrupt and any other
        /// value means corrupt.
        /// </summary>
        public static bool ExecuteIsDirectoryCorrupt(CommandQueue commandQueue, out bool corrupt, ICommunicationsContext context)
        {
            if (!Command.Execute(commandQueue, "&q", out string corruptOut, context))
            {
                corrupt = false;
                return false;
            }
            // Int32.Parse sits outside any try block here, so a reply that is not an integer
            // throws out of this method instead of returning false as the checksum and line-count
            // readers do.
            corrupt = Int32.Parse(corruptOut) != 0;
            return true;
        }
        /// <summary>
        /// Execute get last run after edit of a ED/PROG controller program.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="programName">Name of the program.</param>
        /// <param name="hasBeenRun">The last run after edit holder.</param>
        /// <param name="context">>Cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteGetProgramRunAfterEdit(CommandQueue commandQueue, string programName, out int hasBeenRun, ICommunicationsContext context)
        {
            hasBeenRun = 0;
            // Sends e.g. "!MAIN,T" with an upper-case T; the reply is parsed as a decimal integer
            // and returned raw rather than as a bool, so any non-zero value is left for the caller
            // to interpret.
            if (Command.Execute(commandQueue, string.Format("!{0},T", programName), out string strOut, context))
            {
                try
                {
                    hasBeenRun = Int32.Parse(strOut);
                }
                catch
                {
                    // A non-numeric reply returns false and leaves hasBeenRun at 0.
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Full "v" listing for a named program, e.g. "!MAIN,v", parsed by ParseProgramVariables;
        /// its entries come back with extended_type INVALID and no declaration type.
        /// </summary>
        public static bool ExecuteListVariables(CommandQueue commandQueue, string programName, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            if (Command.Execute(commandQueue, string.Format("!{0},v", programName), out string outputString, context))
            {
                variableList = ParseProgramVariables(outputString);
                return true;
            }
            // On failure the result is null rather than an empty list, so the return value has to
            // be checked before enumerating.
            variableList = null;
            return false;
        }

        /// <summary>
        /// V2 sends the "u" request, e.g. "!MAIN,u", whose reply carries declaration and type
        /// keywords and is parsed by ParseProgramVariables_U.
        /// </summary>
        public static bool ExecuteListVariablesV2(
            CommandQueue commandQueue,
            string programName,
            out IEnumerable<VariableEntry> variableList,
            ICommunicationsContext context)
        {
            if (Command.Execute(commandQueue, string.Format("!{0},u", programName), out string outputString, context))
            {
                // The count of reply lines that ParseProgramVariables_U reports is dropped here;
                // only the index-range overload passes it on.
                int _;
                variableList = ParseProgramVariables_U(outputString, out _);
                return true;
            }
            variableList = null;
            return false;
        }

        /// <summary>
        /// Selected-program "v" listing, sent as "&amp;v".
        /// </summary>
        public static bool ExecuteListVariables(CommandQueue commandQueue, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            if (Command.Execute(commandQueue, "&v", out string outputString, context))
            {
                variableList = ParseProgramVariables(outputString);
                return true;
            }
            variableList = null;
            return false;
        }

        /// <summary>
        /// Selected-program "u" listing, sent as "&amp;u"; the line count is discarded.
        /// </summary>
        public static bool ExecuteListVariablesV2(CommandQueue commandQueue, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            if (Command.Execute(commandQueue, "&u", out string outputString, context))
            {
                variableList = ParseProgramVariables_U(outputString, out int _);
                return true;
            }
            variableList = null;
            return false;
        }

        /// <summary>
        /// Sends "&amp;w", which carries no program name, and writes the types it lists into the
        /// extended_type of matching entries of variableList in place; it adds no entries and
        /// leaves entries that are not mentioned untouched.
        /// </summary>
        public static bool FillExtendedTypes(CommandQueue commandQueue, IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            // The interpolated string has no holes and no format items, so string.Format returns
            // "&w" unchanged.
            if (Command.Execute(commandQueue, string.Format($"&w"), out string outputString, context))
            {
                // If a reply line's text after ';' is not an integer, this parse throws and the
                // exception leaves FillExtendedTypes, with the entries from earlier lines already
                // updated.
                ParseProgramVariables(variableList, outputString);
                return true;
            }
            variableList = null;
            return false;
        }

        /// <summary>
        /// Single-variable "v" query: variableName "X" gives "!MAIN,v,X". The result is still a
        /// list, possibly empty, parsed the same way as a full listing.
        /// </summary>
        public static bool ExecuteListVariable(CommandQueue commandQueue, string variableName, string programName, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            if (Command.Execute(commandQueue, string.Format("!{0},v,{1}", programName, variableName), out string outputString, context))
            {
                variableList = ParseProgramVariables(outputString);
                return true;
            }
            variableList = null;
            return false;
        }

        public static bool ExecuteListVariableV2(
            CommandQueue commandQueue,
            string variableName,
            string programName,
            out IEnumerable<VariableEntry> variableList,
            ICommunicationsContext context)
        {
            // Single-variable "u" query, e.g. "!MAIN,u,X".
            if (Command.Execute(commandQueue, string.Format("!{0},u,{1}", programName, variableName), out string outputString, context))
            {
                int _;
                variableList = ParseProgramVariables_U(outputString, out _);
                return true;
            }
            variableList = null;
            return false;
        }

        public static bool ExecuteListVariables(CommandQueue commandQueue, string programName, int variableIndexFrom, int variableInfexTo, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            // Index range query: 0 and 9 give "!MAIN,0,9v"; the bounds go through as given.
            if (Command.Execute(commandQueue, string.Format("!{0},{1},{2}v", programName, variableIndexFrom.ToString(), variableInfexTo.ToString()), out string outputString, context))
            {
                variableList = ParseProgramVariables(outputString);
                return true;
            }
            variableList = null;
            return false;
        }

        public static bool ExecuteListVariablesV2(CommandQueue commandQueue, string programName, int variableIndexFrom, int variableIndexTo, out IEnumerable<VariableEntry> variableList, out int itemsCountInResult, ICommunicationsContext context)
        {
            // Index-range "u" query: 10 and 19 give "!MAIN,10,19u". itemsCountInResult is the
            // number of reply segments after splitting, including ones the parser skips, and an
            // empty reply still splits into one empty element, giving 1.
            if (Command.Execute(commandQueue, string.Format("!{0},{1},{2}u", programName, variableIndexFrom.ToString(), variableIndexTo.ToString()), out string outputString, context))
            {
                variableList = ParseProgramVariables_U(outputString, out itemsCountInResult);
                return true;
            }
            variableList = null;
            // -1 marks a failed send; a successful reply never yields less than 1, so the two
            // cases can be told apart.
            itemsCountInResult = -1;
            return false;
        }

        public static bool ExecuteListVariable(CommandQueue commandQueue, string variableName, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            // Selected-program single-variable query, e.g. "&v,X".
            if (Command.Execute(commandQueue, string.Format("&v,{0}", variableName), out string outputString, context))
            {
                variableList = ParseProgramVariables(outputString);
                return true;
            }
            variableList = null;
            return false;
        }

        public static bool ExecuteListVariableV2(
            CommandQueue commandQueue,
            string variableName,
            out IEnumerable<VariableEntry> variableList,
            ICommunicationsContext context)
        {
            // Selected-program "u" query for one name, e.g. "&u,X".
            if (Command.Execute(commandQueue, string.Format("&u,{0}", variableName), out string outputString, context))
            {
                int _;
                variableList = ParseProgramVariables_U(outputString, out _);
                return true;
            }
            variableList = null;
            return false;
        }

        #region ParseVariables

        /// <summary>
        /// Values 1 to 5 are plain type codes rather than separate bits, so HasFlag(Numeric) is
        /// also true for Boolean (3) and TargetJ (5); only _F_Array (256) acts as an independent
        /// bit, and each array type is its base code plus 256.
        /// </summary>
        [Flags]
        public enum VariableType : uint
        {
            /// <summary>
            /// Zero, so a default VariableType reads as Invalid.
            /// </summary>
            Invalid = 0,

            Numeric = 1,
            NumericArray = Numeric | _F_Array, // 257
            String = 2,
            StringArray = String | _F_Array, // 258
            Boolean = 3,
            BooleanArray = Boolean | _F_Array, // 259
            Target = 4,
            TargetArray = Target | _F_Array, // 260
            TargetJ = 5,
            TargetJArray = TargetJ | _F_Array, // 261

            /// <summary>Any type: what the HMI designer's validator reports for a name it cannot find (this build's own value).</summary>
            UNIV = 15,
            /// <summary>Any variable type: TGDLib's name for a control reference, which allows every type.</summary>
            Variable = UNIV,

            // Other bits.
            _F_Array = 1 << 8,

            // Predefined types.
            HMI_Value = 4096,
            /// <summary>
            /// HMI_Value is 4096, bit 12 alone; HMI_Control, HMI_Color and HMI_Image add 1, 2 and 3
            /// to it, so their low bits overlap the base type codes.
            /// </summary>
            HMI_Control = 4097,
            HMI_Color = 4098,
            HMI_Image = 4099
        }

        /// <summary>
        /// A closed set of declaration keywords: the constructor is private and Parse hands back
        /// the shared static instances, so two Parse results for the same keyword are the same
        /// object and can be compared by reference.
        /// </summary>
        public sealed class VariableDeclarationType
        {
            private const string DIM = "DIM";
            private const string GLOBAL = "GLOBAL";
            private const string CONSTANT = "CONSTANT";
            private const string DEFCONST = "DEFCONST";
            private const string IMPLICIT = "IMPLICIT";
            public static VariableDeclarationType Dim = new VariableDeclarationType(DIM);
            public static VariableDeclarationType Global = new VariableDeclarationType(GLOBAL);
            public static VariableDeclarationType Constant = new VariableDeclarationType(CONSTANT);
            public static VariableDeclarationType DefConst = new VariableDeclarationType(DEFCONST);
            public static VariableDeclarationType Implicit = new VariableDeclarationType(IMPLICIT);

            public readonly string Name;

            private VariableDeclarationType(string name)
            {
                Name = name;
            }

            /// <summary>
            /// Matching is exact and case-sensitive against the upper-case keywords; any other text
            /// gives null, which ParseProgramVariables_U stores in the entry as it is.
            /// </summary>
            public static VariableDeclarationType Parse(string name)
            {
                switch (name)
                {
                    case DIM:
                        return Dim;
                    case GLOBAL:
                        return Global;
                    case CONSTANT:
                        return Constant;
                    case DEFCONST:
                        return DefConst;
                    case IMPLICIT:
                        return Implicit;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// What length means depends on the constructor and the parser: it is 0 or a count for
        /// scalars, the size for a single-dimension string, and the number of dimensions for arrays
        /// built with the second constructor, whose sizes go in dimension_size.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("Name: {name}, Type: {type}")]
        public class VariableEntry
        {
            public string name { get; protected set; }
            public EDPROG.VariableType type { get; protected set; }
            /// <summary>
            /// Starts as INVALID in both constructors; the internal setter lets the parsers in this
            /// class fill it after construction, through object initializers in
            /// ParseProgramVariables_U and in place in the "&amp;w" pass.
            /// </summary>
            public LOOKUP.SymbolType_t extended_type { get; internal set; }
            public int length { get; protected set; }
            public int[] dimension_size { get; protected set; }
            public VariableDeclarationType declaration_type { get; private set; }

            /// <summary>
            /// Used for scalars and strings; dimension_size stays null for entries made here.
            /// </summary>
            public VariableEntry(string name, VariableType type, int length, VariableDeclarationType declarationType = null)
            {
                this.name = name;
                this.type = type;
                this.extended_type = LOOKUP.SymbolType_t.INVALID;
                this.length = length;
                this.declaration_type = declarationType;
            }

            /// <summary>
            /// The dimensions argument is stored in length, so for arrays length holds the
            /// dimension count, e.g. 2 when dimension_size is [3,4].
            /// </summary>
            public VariableEntry(string name, VariableType type, int dimensions, int[] dimension_size, VariableDeclarationType declarationType = null)
            {
                this.name = name;
                this.type = type;
                this.extended_type = LOOKUP.SymbolType_t.INVALID;
                this.length = dimensions;
                this.dimension_size = dimension_size;
                this.declaration_type = declarationType;
            }
        }

        /// <summary>
        /// Parses the "u" reply: one variable per line, with ':'-separated fields holding the name,
        /// the declaration keyword, the type keyword and a dimension field such as "2(3,4)" in the
        /// first four of at least five fields. Lines with fewer fields, an unknown type keyword or
        /// a malformed dimension field are skipped without error.
        /// </summary>
        private static IEnumerable<VariableEntry> ParseProgramVariables_U(string variableString, out int itemsCountInResult)
        {
            List<VariableEntry> variableList = new List<VariableEntry>();

            var strs = variableString.Split(CommandData.split_ch_CR_NL);
            // Counts every split segment, including blank lines and lines skipped below, so it can
            // be larger than the number of entries returned.
            itemsCountInResult = strs.Length;
            foreach (var str in strs)
            {
                var varParts = str.Split(':');
                // Only fields 0 to 3 are read; a fifth and any later fields only have to exist.
                if (varParts.Length >= 5)
                {
                    // Placeholder, overwritten whenever ParseSymbolType accepts field 2; when it
                    // rejects the keyword the line is skipped, so this Boolean never ends up in an
                    // entry.
                    EDPROG.VariableType varClass = EDPROG.VariableType.Boolean;
                    if (ParseSymbolType(varParts[2], ref varClass))
                    {
                        // The same keyword is mapped twice: once to the coarse VariableType, and
                        // once to the finer symbol type, which keeps INTEGER and FLOAT apart
                        // although both map to Numeric.
                        var s_type = ParseSymbolType(varParts[2]);
                        // An unknown declaration keyword does not skip the line; the entry is kept
                        // with a null declaration_type.
                        var decl = VariableDeclarationType.Parse(varParts[1]);
                        var dim = varParts[3];
                        var bracketPos = dim.IndexOf('(');
                        // At least one character must come before '('; a field with no bracket
                        // (-1) or one starting with it (0) drops the line.
                        if (bracketPos < 1)
                        {
                            continue;
                        }

                        int dims = 0;
                        // && binds tighter than ||, so the count is parsed only when exactly one
                        // character precedes '(', and a non-digit there drops the line. With two
                        // or more characters before the bracket nothing is parsed and dims stays
                        // 0, so the line becomes a scalar; a count above 3 drops it.
                        if (bracketPos == 1 && int.TryParse(dim.Substring(0, bracketPos), out dims) == false || dims > 3)
                        {
                            continue;
                        }

                        int[] dimSpec = null;
                        if (dims > 0)
                        {
                            // The search starts at the '(' position, so a ')' that is found sits
                            // at index 2 or later, and the < 2 test in effect rejects only a
                            // missing ')' (-1).
                            var posClosingBracket = dim.IndexOf(')', bracketPos);
                            if (posClosingBracket < 2)
                            {
                                continue;
                            }

                            // Takes the text between the brackets: "2(3,4)" has '(' at 1 and ')'
                            // at 5, giving Substring(2, 3) = "3,4" and the sizes "3" and "4",
                            // whose count must match the declared 2.
                            var dimStrings = dim.Substring(bracketPos + 1, posClosingBracket - bracketPos - 1).Split(',');
                            if (dims != dimStrings.Length)
                            {
                                continue; //invalid dim args
                            }

                            dimSpec = new int[dims];
                            int idx = 0;
                            // Stops at the first size that is not an integer, so idx falling short
                            // of dims means a bad size and the line is dropped; "2(3,x)" stops
                            // with idx 1.
                            while (idx < dims && int.TryParse(dimStrings[idx], out dimSpec[idx]))
                            {
                                ++idx;
                            }

                            if (idx < dims)
                            {
                                continue;
                            }
                        }

                        if (dimSpec != null)
                        {
                            // A dimensioned STRING stays String rather than becoming StringArray:
                            // a single size becomes its length ("1(20)" gives 20), and a
                            // multi-dimensional string gets length 0 with no sizes kept.
                            if (varClass == VariableType.String)
                            {
                                variableList.Add(new VariableEntry(varParts[0], varClass, dimSpec.Length == 1 ? dimSpec[0] : 0, decl)
                                {
                                    extended_type = s_type
                                });
                            }
                            else
                            {
                                // INTEGER and FLOAT both map to plain Numeric, so a dimension spec
                                // is what promotes them to NumericArray here; the symbol type is
                                // left as mapped, so an integer array is NumericArray with
                                // extended type INTEGER.
                                if (varClass == VariableType.Numeric) //have to identify the differences from scalar to proper floats
                                {
                                    varClass = VariableType.NumericArray;
                                    if (s_type == LOOKUP.SymbolType_t.INVALID)
                                    {
                                        s_type = LOOKUP.SymbolType_t.VECTOR;
                                    }
                                }
                                // Other types, including those already named ...ARRAY, keep their
                                // class and get the dimension count in length and the sizes in
                                // dimension_size.
                                variableList.Add(new VariableEntry(varParts[0], varClass, dims, dimSpec, decl)
                                {
                                    extended_type = s_type
                                });
                            }
                        }
                        else //scalar, not an array
                        {
                            // No dimension spec ("0(" or a multi-character prefix such as "10(")
                            // gives a scalar whose length is 0.
                            variableList.Add(new VariableEntry(varParts[0], varClass, dims, decl)
                            {
                                extended_type = s_type
                            });
                        }
                    }
                }
            }
            return variableList;
        }
        /// <summary>
        /// Parses the older "v" reply, one variable per line with ':'-separated fields, and the
        /// number of fields selects the layout: name:TYPE, name:TYPE:count, or
        /// name:TYPE:dims:size... . No declaration or extended type is set, and lines that fit none
        /// of these are skipped.
        /// </summary>
        private static IEnumerable<VariableEntry> ParseProgramVariables(string variableString)
        {
            List<VariableEntry> variableList = new List<VariableEntry>();

            var strs = variableString.Split(CommandData.split_ch_CR_NL);
            foreach (var str in strs)
            {
                var varParts = str.Split(':');
                // Two fields, e.g. "X:NUMBER", give a scalar with length 0; only NUMBER and STRING
                // are accepted and anything else is skipped.
                if (varParts.Count() == 2)
                {
                    VariableType varClass;
                    if (varParts[1] == "NUMBER")
                    {
                        varClass = VariableType.Numeric;
                    }
                    else if (varParts[1] == "STRING")
                    {
                        varClass = VariableType.String;
                    }
                    else
                    {
                        continue;
                    }
                    variableList.Add(new VariableEntry(varParts[0], varClass, 0));
                    continue;
                }
                else if (varParts.Count() == 3)
                {
                    VariableType varClass;
                    if (varParts[1] == "NUMBER")
                    {
                        varClass = VariableType.Numeric;
                    }
                    else if (varParts[1] == "STRING")
                    {
                        varClass = VariableType.String;
                    }
                    else
                    {
                        continue;
                    }

                    // Three fields, e.g. "S:STRING:20": the third field becomes length, and a
                    // non-integer there skips the line.
                    int count = 0;
                    if (!int.TryParse(varParts[2], out count))
                    {
                        continue;
                    }
                    variableList.Add(new VariableEntry(varParts[0], varClass, count));
                    continue;
                }
                else if (varParts.Count() > 3)
                {
                    VariableType varClass;
                    // More than three fields is the array layout; plain STRING is accepted here
                    // too but NUMBER is not, so "X:NUMBER:1:5" is dropped.
                    if (varParts[1] == "NUMBERARRAY")
                    {
                        varClass = VariableType.NumericArray;
                    }
                    else if (varParts[1] == "STRINGARRAY")
                    {
                        varClass = VariableType.StringArray;
                    }
                    else if (varParts[1] == "STRING")
                    {
                        varClass = VariableType.String;
                    }
                    else
                    {
                        continue;
                    }
                    
                    int dims = 0;
                    // The declared count must be an integer no greater than 3 and no greater than
                    // the number of size fields present: "A:NUMBERARRAY:2:3:4" has 5 fields, so 2
                    // dimensions fit, while "A:NUMBERARRAY:3:3:4" is dropped. Size fields beyond
                    // dims are ignored.
                    if (int.TryParse(varParts[2], out dims) == false || dims > 3 || dims > varParts.Count() - 3)
                    {
                        continue; //invalid dims
                    }

                    int[] dimSize = new int[dims];
                    int idx = 0;
                    // Reads sizes from field 3 onward and stops at the first non-integer, which
                    // drops the line.
                    while (idx < dims && int.TryParse(varParts[3 + idx], out dimSize[idx]))
                    {
                        ++idx;
                    }
                    if (idx < dims)
                    {
                        continue; //invalid dims
                    }
                    // As in the "u" parser, a dimensioned STRING becomes a String entry whose
                    // length is its single size ("S:STRING:1:20" gives 20), or 0 when it has more
                    // dimensions; STRINGARRAY and NUMBERARRAY keep their sizes.
                    if (varClass == VariableType.String)
                    {
                        variableList.Add(new VariableEntry(varParts[0], varClass, dimSize.Length == 1 ? dimSize[0] : 0));
                    }
                    else
                    {
                        variableList.Add(new VariableEntry(varParts[0], varClass, dims, dimSize));
                    }
                }
            }
            return variableList;
        }

        /// <summary>
        /// Applies the "&amp;w" reply to existing entries: each line is "names:TYPE;info", where
        /// names is a comma-separated list, so "A,B:FLOAT;0" sets the extended_type of A and B to
        /// SCALAR. Lines without exactly one ';' are ignored, as are type keywords that map to
        /// INVALID.
        /// </summary>
        private static void ParseProgramVariables(IEnumerable<VariableEntry> variableList, string variableString)
        {
            var strs = variableString.Split(CommandData.split_ch_CR_NL);
            foreach (var varPartsBase in strs)
            {
                var varParts = varPartsBase.Split(';');
                if (varParts.Count() == 2)
                {
                    // int.Parse throws on a non-integer, which stops the pass with earlier lines
                    // already applied.
                    int _type_info = int.Parse(varParts[1]); //type_info is currently not in use
                    varParts = varParts[0].Split(':');

                    // Only the first two ':' fields are used: the name list in field 0 and the
                    // type keyword in field 1.
                    if (varParts.Count() >= 2)
                    {
                        LOOKUP.SymbolType_t type = ParseSymbolType(varParts[1]);
                        if (type != LOOKUP.SymbolType_t.INVALID)
                        {
                            varParts = varParts[0].Split(',');
                            foreach (var name in varParts)
                            {
                                // Each name is looked up with a linear scan using an exact,
                                // case-sensitive comparison; only the first entry with that name
                                // is updated, and names not in the list are skipped.
                                VariableEntry varEntry = variableList.FirstOrDefault(x => x.name == name);
                                if (varEntry != null)
                                {
                                    varEntry.extended_type = type;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a type keyword to the coarse VariableType with exact, upper-case matching; varType
        /// is left unchanged when false is returned, and INTEGER and FLOAT both land on Numeric,
        /// with their ...ARRAY forms on NumericArray. A keyword added here but not to the private
        /// overload below would get extended type INVALID.
        /// </summary>
        public static bool ParseSymbolType(string symbolType, ref EDPROG.VariableType varType)
        {
            switch (symbolType)
            {
                case "STRING":
                    varType = EDPROG.VariableType.String;
                    return true;

                case "INTEGERARRAY":
                case "FLOATARRAY":
                    varType = EDPROG.VariableType.NumericArray;
                    return true;
                case "INTEGER":
                case "FLOAT":
                    varType = EDPROG.VariableType.Numeric;
                    return true;

                case "STRINGARRAY":
                    varType = EDPROG.VariableType.StringArray;
                    return true;

                case "BOOLEANARRAY":
                    varType = EDPROG.VariableType.BooleanArray;
                    return true;
                case "BOOLEAN":
                    varType = EDPROG.VariableType.Boolean;
                    return true;

                case "TARGETARRAY":
                    varType = EDPROG.VariableType.TargetArray;
                    return true;
                case "TARGET":
                    varType = EDPROG.VariableType.Target;
                    return true;

                case "TARGETJARRAY":
                    varType = EDPROG.VariableType.TargetJArray;
                    return true;
                case "TARGETJ":
                    varType = EDPROG.VariableType.TargetJ;
                    return true;

                default:
                    return false;
            }
        }
        /// <summary>
        /// Finer mapping of the same keywords to the symbol type, keeping integer and float apart
        /// (FLOAT to SCALAR, FLOATARRAY to VECTOR); an unknown keyword gives INVALID, which the
        /// "&amp;w" pass uses to skip a line.
        /// </summary>
        private static LOOKUP.SymbolType_t ParseSymbolType(string symbolType)
        {
            LOOKUP.SymbolType_t type = LOOKUP.SymbolType_t.INVALID;
            switch (symbolType)
            {
                case "STRING":
                    type = LOOKUP.SymbolType_t.STRING;
                    break;
                case "INTEGERARRAY":
                    type = LOOKUP.SymbolType_t.INTEGER_ARRAY;
                    break;
                case "INTEGER":
                    type = LOOKUP.SymbolType_t.INTEGER;
                    break;
                case "BOOLEANARRAY":
                    type = LOOKUP.SymbolType_t.BOOLEAN_ARRAY;
                    break;
                case "BOOLEAN":
                    type = LOOKUP.SymbolType_t.BOOLEAN;
                    break;
                case "FLOATARRAY":
                    type = LOOKUP.SymbolType_t.VECTOR;
                    break;
                case "FLOAT":
                    type = LOOKUP.SymbolType_t.SCALAR;
                    break;
                case "TARGETARRAY":
                    type = LOOKUP.SymbolType_t.TARGET_ARRAY;
                    break;
                case "TARGET":
                    type = LOOKUP.SymbolType_t.TARGET;
                    break;
                case "TARGETJARRAY":
                    type = LOOKUP.SymbolType_t.TARGETJ_ARRAY;
                    break;
                case "TARGETJ":
                    type = LOOKUP.SymbolType_t.TARGETJ;
                    break;
            }

            return type;
        }
        #endregion
        
        /// <summary>
        /// Executes the commit, which commits any program edits or dynamic compensation changes to flash.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="canceller">The canceller.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteCommit(CommandQueue commandQueue, ICommunicationsContext canceller)
        {
            // Sent as "&M" with no program name and no reply text collected.
            return Command.Execute(commandQueue, "&M", canceller);
        }
        /// <summary>
        /// Execute get the currently selected program.
        /// </summary>
        /// <param name="commandQueue">The communication queue.</param>
        /// <param name="selectedProgram">The program name.</param>
        /// <param name="canceller">The cancaller token.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteGetSelectedProgram
            (CommandQueue commandQueue, out string selectedProgram, ICommunicationsContext canceller)
        {
            // Sent as "&C"; the reply string goes back as it is in selectedProgram, with no
            // trimming or parsing here.
            return Command.Execute(commandQueue, "&C", out selectedProgram, canceller);
        }
    }
}
