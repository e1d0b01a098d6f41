/*
 * Reads the symbol names and symbol data of a program through LOOKUP commands. It then reads and
 * writes variables within a process, either by numeric offset or by program and variable name,
 * with each command ending in PROC(n). ExecuteGetVariableData turns a reply number into an offset
 * and a SymbolType_t, and that offset is what the offset-based get and set overloads take. Numeric
 * reads expect a reply that starts with the character '0' followed by a number in the invariant
 * culture. When that number cannot be read, the command and the reply are added to context.Error.
 * The overloads differ by value type: double, long, bool and string.
 */
using System;
using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
    public class LOOKUP : Command
    {
        /// <summary>
        /// Symbol types decoded by ExecuteGetVariableData. Several names share one value, so
        /// ToString on a value may return any of those names; compare values, not names.
        /// </summary>
        public enum SymbolType_t
        {
            INVALID = -1,
            SCALAR = 0,
            STRING = 1,
            VECTOR = 2,
            ARRAY = 3,
            LABEL = 4,
            INCLUDE = 5,
            INTEGER = 6,
            INTEGER_ARRAY = 7,
            BOOLEAN = 8,
            BOOLEAN_ARRAY = 9,
            TARGET = 10,
            TARGET_ARRAY = 11,
            TARGETJ = 12,
            TARGETJ_ARRAY = 13,
            // a task number, and a variable that could not be looked up; the reply gives no code for them
            ST_TASK = 14,   // this build's own value
            FAULT = 15,     // this build's own value
            // names the editors use: NONE/NAN/Unknown for no symbol, ST_VARIANT/Numeric for a
            // plain numeric variable, INT/INT64 for an integer; DOUBLE, ULONG64 and ALIAS_BOOLEAN
            // are the array forms that only an indexed read can fetch
            NONE = INVALID,
            NAN = INVALID,
            Unknown = INVALID,
            ST_VARIANT = SCALAR,
            Numeric = SCALAR,
            FLOAT = VECTOR,
            DOUBLE = ARRAY,
            String = STRING,
            INT = INTEGER,
            INT64 = INTEGER,
            ULONG64 = INTEGER_ARRAY,
            Boolean = BOOLEAN,
            VT_BOOL = BOOLEAN,
            ALIAS_BOOLEAN = BOOLEAN_ARRAY
        };

        /// <summary>
        /// Sends the program name together with start and count, and returns one entry per
        /// non-empty reply line. An empty reply therefore gives an empty array, not null.
        /// </summary>
        public static bool ExecuteGetVariableList(CommandQueue commandQueue, string program, int start, int count, out string[] variable, ICommunicationsContext context)
        {
            string str;
            if (!Execute(commandQueue, string.Format("LOOKUP(\"{0}\",{1},{2})", program, start, count), out str, context))
            {
                variable = null;
                return false;
            }

            variable = str.Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries);
            return true;
        }

        /// <summary>
        /// The reply is one number: its integer part is the offset and its first decimal digit is
        /// the type. For example, 25.6 gives offset 25 and type round(0.6*10) = 6, which is
        /// INTEGER. The parse uses the invariant culture, so the decimal point is '.'. On any
        /// failure, offset is -1 and the type is INVALID.
        /// </summary>
        public static bool ExecuteGetVariableData(CommandQueue commandQueue, string program, string variable, out int offset, out SymbolType_t symbol_type, ICommunicationsContext context)
        {
            string str;
            if (!Execute(commandQueue, string.Format("?LOOKUP(\"{0}\",\"{1}\");", program, variable), out str, context))
            {
                offset = -1;
                symbol_type = SymbolType_t.INVALID;
                return false;
            }

            double dat;
            if (!double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out dat))
            {
                offset = -1;
                symbol_type = SymbolType_t.INVALID;
                return false;
            }

            offset = (int)dat;
            // Rounding rather than truncating is needed because (25.6 - 25) * 10 in binary
            // floating point comes out just under 6.
            symbol_type = (SymbolType_t)(int)Math.Round((dat - offset) * 10);
            return true;
        }

        /// <summary>
        /// Numeric read of the slot at the given offset within process n. A good reply is the
        /// character '0' followed by the number, so 03.25 gives 3.25. An empty reply, any other
        /// first character or an unparsable remainder is logged to context.Error with the command,
        /// and the method returns false with value 0. A failed send returns false without logging
        /// here.
        /// </summary>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, int offset, int process, out double value, ICommunicationsContext context)
        {
            string response;
            string command = string.Format(CultureInfo.InvariantCulture, "?LOOKUP(3,{0}) PROC({1});", offset, process);
            if (!Execute(commandQueue, command, out response, context))
            {
                value = 0;
                return false;
            }

            if (string.IsNullOrEmpty(response) || response[0] != '0' || !double.TryParse(response.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                context.Error.Add(new ErrorContext.MinoLinError(command, string.Format(Properties.Resources.StrFailedToParseResponse_, response)));
                value = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Write counterpart of the double read, using code 4. The value is formatted in the
        /// invariant culture, so a comma decimal separator never reaches the controller.
        /// </summary>
        public static bool ExecuteSetProcessVariable(CommandQueue commandQueue, int offset, int process, double value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "LOOKUP(4,{0},{2}) PROC({1})", offset, process, value), context);
        }

        /// <summary>
        /// First tries an exact long parse of the text after the leading '0', so large integers
        /// keep every digit. Only if that fails is the text read as a double and truncated toward
        /// zero: 012.7 gives 12, and 0-3.9 gives -3.
        /// </summary>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, int offset, int process, out long value, ICommunicationsContext context)
        {
            string response;
            string command = string.Format(CultureInfo.InvariantCulture, "?LOOKUP(3,{0}) PROC({1});", offset, process);
            if (!Execute(commandQueue, command, out response, context))
            {
                value = 0;
                return false;
            }

            bool badResponse = (string.IsNullOrEmpty(response) || response[0] != '0');
            if (badResponse || !long.TryParse(response.Substring(1), out value))
            {
                double d;
                if (badResponse || !double.TryParse(response.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    context.Error.Add(new ErrorContext.MinoLinError(command, string.Format(Properties.Resources.StrFailedToParseResponse_, response)));
                    value = 0;
                    return false;
                }

                value = (long)d;
            }

            return true;
        }

        public static bool ExecuteSetProcessVariable(CommandQueue commandQueue, int offset, int process, int value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "LOOKUP(4,{0},{2}) PROC({1})", offset, process, value), context);
        }

        /// <summary>
        /// A failed send or a reply without the leading '0' returns false without logging; an
        /// unreadable number after the '0' is logged. Any nonzero number gives true.
        /// </summary>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, int offset, int process, out bool value, ICommunicationsContext context)
        {
            string response;
            string command = string.Format(CultureInfo.InvariantCulture, "?LOOKUP(3,{0}) PROC({1});", offset, process);
            if (!Execute(commandQueue, command, out response, context) || string.IsNullOrEmpty(response) || response[0] != '0')
            {
                value = false;
                return false;
            }

            double d;
            if (string.IsNullOrEmpty(response) || response[0] != '0' || !double.TryParse(response.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                context.Error.Add(new ErrorContext.MinoLinError(command, string.Format(Properties.Resources.StrFailedToParseResponse_, response)));
                value = false;
                return false;
            }

            value = (d != 0);
            return true;
        }

        /// <summary>
        /// True is written as 255 (0xFF) and false as 0, through the same numeric write code.
        /// </summary>
        public static bool ExecuteSetProcessVariable(CommandQueue commandQueue, int offset, int process, bool value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "LOOKUP(4,{0},{2}) PROC({1})", offset, process, value ? 0xFF : 0), context);
        }

        /// <summary>
        /// String read with code 5; the reply text is returned as it is.
        /// </summary>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, int offset, int process, out string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("?LOOKUP(5,{0}) PROC({1});", offset, process), out value, context);
        }

        /// <summary>
        /// String write with code 6, with the value inside quotes.
        /// </summary>
        public static bool ExecuteSetProcessVariable(CommandQueue commandQueue, int offset, int process, string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("LOOKUP(6,{0},\"{2}\") PROC({1})", offset, process, value), context);
        }

        /// <summary>
        /// The name-based forms pass the program name, the variable name and a mode digit instead
        /// of an offset. The digit is 5 here for a string and 3 in the numeric overloads below,
        /// matching the codes the offset-based reads use.
        /// </summary>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, string program, string variable, int process, out string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("?LOOKUP(\"{0}\",\"{1}\",5) PROC({2});", program, variable, process), out value, context);
        }

        /// <summary>
        /// Same checks as the offset-based bool read: it returns false without logging on a failed
        /// send or a missing leading '0', and logs an error when the number cannot be parsed.
        /// </summary>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, string program, string variable, int process, out bool value, ICommunicationsContext context)
        {
            string response = string.Empty;
            string command = string.Format("?LOOKUP(\"{0}\",\"{1}\",3) PROC({2});", program, variable, process);
            if (!Execute(commandQueue, command, out response, context) || string.IsNullOrEmpty(response) || response[0] != '0')
            {
                value = false;
                return false;
            }

            double d;
            if (string.IsNullOrEmpty(response) || response[0] != '0' || !double.TryParse(response.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                context.Error.Add(new ErrorContext.MinoLinError(command, string.Format(Properties.Resources.StrFailedToParseResponse_, response)));
                value = false;
                return false;
            }
            value = (d != 0);
            return true;
        }

        /// <summary>
        /// Name-based double read, with the same '0'-prefix rule and error logging as the offset
        /// form.
        /// </summary>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, string program, string variable, int process, out double value, ICommunicationsContext context)
        {
            string response;
            string command = string.Format("?LOOKUP(\"{0}\",\"{1}\",3) PROC({2});", program, variable, process);
            if (!Execute(commandQueue, command, out response, context))
            {
                value = 0;
                return false;
            }

            if (string.IsNullOrEmpty(response) || response[0] != '0' || !double.TryParse(response.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                context.Error.Add(new ErrorContext.MinoLinError(command, string.Format(Properties.Resources.StrFailedToParseResponse_, response)));
                value = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Name-based long read: an exact long parse first, then a double truncated toward zero, as
        /// in the offset form.
        /// </summary>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, string program, string variable, int process, out long value, ICommunicationsContext context)
        {
            string response;
            string command = string.Format("?LOOKUP(\"{0}\",\"{1}\",3) PROC({2});", program, variable, process);
            if (!Execute(commandQueue, command, out response, context))
            {
                value = 0;
                return false;
            }

            bool badResponse = (string.IsNullOrEmpty(response) || response[0] != '0');
            if (badResponse || !long.TryParse(response.Substring(1), out value))
            {
                double d;
                if (badResponse || !double.TryParse(response.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    context.Error.Add(new ErrorContext.MinoLinError(command, string.Format(Properties.Resources.StrFailedToParseResponse_, response)));
                    value = 0;
                    return false;
                }

                value = (long)d;
            }

            return true;
        }
    }
}
