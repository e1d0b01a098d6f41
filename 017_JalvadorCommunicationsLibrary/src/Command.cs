/*
 * Provides shared plumbing for controller commands. CommandData carries one command's text, an
 * optional response-terminator pattern and the regex used to find errors in the reply, and it
 * receives the reply's data. Command's static Execute overloads build a CommandData, pick a
 * channel and pass it to CommandQueue.Execute; when no queue exists they record a not-connected
 * error on the context instead. The other helpers convert doubles to and from the controller's
 * invariant-culture text, including its '#'-prefixed sentinel values. They also split a reply into
 * lines and check its trailing numeric status.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// A per-command record passed by ref through CommandQueue, which fills data with the text
    /// between the echoed command and the terminator.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("cmd: {command}, data: {data}")]
    public struct CommandData
    {
        public string command;
        public string data;
        /// <summary>
        /// This is regex text, not a literal. CommandQueue prepends it to the channel's default
        /// terminator pattern; an empty value means the default pattern alone.
        /// </summary>
        public string terminator;
        /// <summary>
        /// CommandQueue reads the match groups t, n and s (and l, p, pe and pl for COMPILE or LINK)
        /// to build errors. Constructors that take no regex use
        /// CommandQueue.commandErrorExpression.
        /// </summary>
        public Regex errorExpression;

        public CommandData(string command, string terminator, Regex errorExpression)
        {
            this.command = command;
            this.terminator = terminator;
            this.errorExpression = errorExpression;
            // data starts empty and stays empty unless a reply with a matching terminator is
            // found.
            data = string.Empty;
        }

        public CommandData(string command, string terminator) : this(command, terminator, CommandQueue.commandErrorExpression)
        {
        }

        public CommandData(string command) : this(command, string.Empty)
        {
        }
        public CommandData(string command, Regex errorExpression) : this(command, string.Empty, errorExpression)
        {
        }

        /// <summary>
        /// CR and LF are the separators SplitAnswerToLinesAndCheckForSuccess uses to break a reply
        /// into lines.
        /// </summary>
        public static readonly char[] split_ch_CR_NL = new char[] { '\r', '\n' };
        public static readonly char[] split_ch_comma = new char[] { ',' };
    }

    public abstract class Command
    {
        protected const int maxCommandLength = 80;

        /// <summary>
        /// Returns false with a not-connected error on the context when commandQueue is null;
        /// otherwise returns whatever the queue's Execute returns.
        /// </summary>
        protected static bool Execute(CommandQueue commandQueue, Channel_t channel, ref CommandData commandData, ICommunicationsContext context)
        {
            if (commandQueue == null)
            {
                context.Error.Add(new ErrorContext.MinoLinError(Properties.Resources.StrNotConnected));
                return false;
            }

            return commandQueue.Execute(channel, ref commandData, context);
        }

        protected static bool Execute(CommandQueue commandQueue, Channel_t channel, CommandData[] commandDatas, ICommunicationsContext context)
        {
            if (commandQueue == null)
            {
                context.Error.Add(new ErrorContext.MinoLinError(Properties.Resources.StrNotConnected));
                return false;
            }

            return commandQueue.Execute(channel, commandDatas, context);
        }

        protected static bool Execute(CommandQueue commandQueue, ref CommandData commandData, ICommunicationsContext context)
        {
            if (commandQueue == null)
            {
                context.Error.Add(new ErrorContext.MinoLinError(Properties.Resources.StrNotConnected));
                return false;
            }

            // The channel comes from the protocol's channel mode: channel8 when it is on, channel0
            // otherwise.
            return Execute(commandQueue, commandQueue.mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channel8 : Channel_t.channel0, ref commandData, context);
        }

        protected static bool Execute(CommandQueue commandQueue, CommandData[] commandDatas, ICommunicationsContext context)
        {
            if (commandQueue == null)
            {
                context.Error.Add(new ErrorContext.MinoLinError(Properties.Resources.StrNotConnected));
                return false;
            }

            // Uses the same channel choice as the single-command form; every command in the array
            // goes to that one channel.
            return Execute(commandQueue, commandQueue.mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channel8 : Channel_t.channel0, commandDatas, context);
        }

        protected static bool Execute(CommandQueue commandQueue, string command, string terminator, ICommunicationsContext context)
        {
            var commandData = new CommandData(command, terminator);
            return Execute(commandQueue, ref commandData, context);
        }

        protected static bool Execute(CommandQueue commandQueue, string command, ICommunicationsContext context)
        {
            var commandData = new CommandData(command);
            return Execute(commandQueue, ref commandData, context);
        }

        protected static bool Execute(CommandQueue commandQueue, string command, Regex errorExpression, ICommunicationsContext context)
        {
            var commandData = new CommandData(command, errorExpression);
            return Execute(commandQueue, ref commandData, context);
        }

        protected static bool Execute(CommandQueue commandQueue, Channel_t channel, string command, ICommunicationsContext context)
        {
            var commandData = new CommandData(command);
            return Execute(commandQueue, channel, ref commandData, context);
        }

        /// <summary>
        /// Returns the captured reply data through out. On any failure that data is the empty
        /// string set by the constructor.
        /// </summary>
        protected static bool Execute(CommandQueue commandQueue, string command, out string data, ICommunicationsContext context)
        {
            var commandData = new CommandData(command);
            var retVal = Execute(commandQueue, ref commandData, context);
            data = commandData.data;
            return retVal;
        }

        // Double controller format specifier: G17 (since CNK6)
        // The precision specifier defines the maximum number of significant digits that can be represented in the result.
        // To ensure that the numeric value roundtrips without loss of precision, use the R format string,
        // which provides a combination of the G format and 17 digits of precision.
        // For backwards compatibility, you can still specify the R format string with the various overloads
        // of the ToString(String) method, where this method is defined as
        // controller.ToString("R", CultureInfo.InvariantCulture).
        public static String ToStringForController(double value)
        {
            // g17 keeps 17 significant digits so the value round-trips, and the invariant culture
            // forces '.' as the decimal separator; for example, 0.1 becomes "0.10000000000000001".
            return value.ToString("g17", CultureInfo.InvariantCulture.NumberFormat);
        }

        public static String ToStringForController(double value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Every missing or unparsable value becomes NaN, so the result cannot be told apart from
        /// the controller's NaN sentinel. The nullable form keeps the two apart.
        /// </summary>
        public static double FromStringFromControllerToDouble(String sValue)
        {
            var retVal = FromStringFromControllerToNullableDouble(sValue);
            if (retVal == null)
            {
                return double.NaN;
            }
            return retVal.Value;
        }

        /// <summary>
        /// Exact matches on the sentinel strings are checked first. Anything else goes through
        /// double.TryParse with NumberStyles.Float in the invariant culture: "1.5e3" gives 1500,
        /// while "1,5" or null gives null.
        /// </summary>
        public static double? FromStringFromControllerToNullableDouble(String sValue)
        {
            switch (sValue)
            {
                // A field of 29 '#' characters means no value.
                case _29_dashes:
                    {
                        return null;
                    }
                case _PRMBLK_NAN:
                    {
                        return double.NaN;
                    }
                case _PRMBLK_INF:
                    {
                        return double.PositiveInfinity;
                    }
                // The SUB sentinel is read as zero.
                case _PRMBLK_SUB:
                    {
                        return 0.0;
                    }
                default:
                    {
                        double r;
                        if (double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out r))
                        {
                            return r;
                        }
                        break;
                    }
            }
            return null;
        }

        private const string _29_dashes = "#############################";
        private const string _PRMBLK_INF = "#INVALID_INF";
        private const string _PRMBLK_NAN = "#INVALID_NAN";
        private const string _PRMBLK_SUB = "#INVALID_SUB";

        /// <summary>
        /// With checkForSuccess false, the split lines are returned as they are (null for a null
        /// response) and the result is true. Otherwise the last line must be an integer status,
        /// which is removed from lines. A status of -1 means success; any other value reports a
        /// failure to the context and returns false.
        /// </summary>
        public static bool SplitAnswerToLinesAndCheckForSuccess(string response, out string[] lines, bool checkForSuccess, string errorSource, ICommunicationsContext context)
        {
            // RemoveEmptyEntries drops blank lines, so CR LF pairs and trailing newlines never
            // produce empty entries.
            lines = response == null ? null : response.Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries);
            if (!checkForSuccess)
            {
                return true; // all done
            }

            {
                if (lines == null || lines.Length == 0)
                {
                    ReportError(context, errorSource, Properties.Resources.StrEmptyResponse_ + response);
                    return false;
                }
                var l = lines.Length;

                var statusString = lines[l - 1];

                // Example: "12\r\n34\r\n-1" splits into three lines; the status "-1" is taken off
                // and lines shrinks to ["12","34"].
                Array.Resize(ref lines, l - 1);

                Int32 result;
                // A non-numeric last line, such as a prompt, is reported as an invalid response
                // together with the full text.
                if (!Int32.TryParse(statusString, out result))
                {
                    ReportError(context, errorSource, Properties.Resources.StrInvalidResponse_ + response);
                    return false;
                }

                if (result != -1)
                {
                    // The full reply goes into the error only when there were lines besides the
                    // status.
                    if (l > 1)
                    {
                        ReportError(context, errorSource, string.Format(Properties.Resources.StrCommandFailedWithResponse_0_, response));
                    }
                    else
                    {
                        ReportError(context, errorSource, Properties.Resources.StrCommandFailed_);
                    }
                    return false; // all done
                }
            }
            return true;
        }

        /// <summary>
        /// Errors are added to context.Error instead of being thrown.
        /// </summary>
        public static void ReportError(ICommunicationsContext context, string errorSource, string errorMessage)
        {
            context.Error.Add(new ErrorContext.MinoLinError(errorSource, errorMessage));
        }

    }
}
