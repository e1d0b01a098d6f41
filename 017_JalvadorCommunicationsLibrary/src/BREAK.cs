/*
 * Drives the controller's breakpoint commands: adding, deleting, listing and resetting
 * breakpoints, optionally scoped to one program. The public Execute* methods pick a command name.
 * The private Execute overloads format that name with a quoted program name, a line number or
 * both, then pass the text to the base Command executor. List replies are parsed line by line with
 * lineParser into BreakPoint objects, and each "Line" entry takes the program named by the most
 * recent "Program" header.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    public class BREAK : Command
    {
        /// <summary>
        /// Immutable record of one listed breakpoint; the setters are private, so values come only
        /// from the constructor.
        /// </summary>
        public class BreakPoint
        {
            public string program { get; private set; }
            public int lineNumber { get; private set; }
            public string lineText { get; private set; }
            public BreakPoint( string program, int lineNumber, string lineText )
            {
                this.program = program;
                this.lineNumber = lineNumber;
                this.lineText = lineText;
            }
        }

        /// <summary>
        /// Matches either a "Program: name" header or a "Line N: text" entry. Both alternatives
        /// name their group "type", so its value is the literal word that matched, and
        /// ExplicitCapture stops the unnamed parentheses from capturing. The pattern is not
        /// anchored, so it can match part of a longer line.
        /// </summary>
        private static Regex lineParser = new Regex(@"((?<type>Program): (?<program>.+))" +
                                                "|" +
                                                @"((?<type>Line) (?<lineNumber>[0-9]+): (?<lineText>.*))",
                RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        private static bool Execute(CommandQueue commandQueue, string command, string program, int line, out string response, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} \"{1}\",{2}", command, program, line), out response, context);
        }

        private static bool Execute(CommandQueue commandQueue, string command, string program, int line, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} \"{1}\",{2}", command, program, line), context);
        }

        /// <summary>
        /// Line-only form with no program, e.g. BREAK_DELETE 10.
        /// </summary>
        private static bool Execute(CommandQueue commandQueue, string command, int line, out string response, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} {1}", command, line), out response, context);
        }

        private static bool Execute(CommandQueue commandQueue, string command, int line, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} {1}", command, line), context);
        }

        private static bool Execute(CommandQueue commandQueue, string command, string program, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} \"{1}\"", command, program), context);
        }

        private static bool Execute(CommandQueue commandQueue, string command, string program, out string response, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} \"{1}\"", command, program), out response, context);
        }

        public static bool ExecuteAdd(CommandQueue commandQueue, string program, int line, out int resultLine, ICommunicationsContext context)
        {
            // resultLine is the integer the controller sends back; a reply that is not an integer
            // makes Int32.Parse throw rather than return false.
            if (!Execute(commandQueue, "BREAK_ADD", program, line, out string resultString, context))
            {
                resultLine = -1;
                return false;
            }

            resultLine = Int32.Parse(resultString);

            return true;
        }

        public static bool ExecuteDelete(CommandQueue commandQueue, string program, int line, ICommunicationsContext context)
        {
            return Execute(commandQueue, "BREAK_DELETE", program, line, context);
        }

        public static bool ExecuteDelete(CommandQueue commandQueue, int line, ICommunicationsContext context)
        {
            return Execute(commandQueue, "BREAK_DELETE", line, context);
        }

        private static bool ParseListResponse(string response, out List<BreakPoint> breakPoints)
        {
            breakPoints = new List<BreakPoint>();

            string[] lines = response.Split(CommandData.split_ch_CR_NL, System.StringSplitOptions.RemoveEmptyEntries);

            string currentProgram = "";

            foreach (string line in lines)
            {
                if (lineParser.IsMatch(line))
                {
                    GroupCollection groups = lineParser.Match(line).Groups;
                    string type = groups["type"].ToString();
                    if (type.Equals("Program"))
                    {
                        currentProgram = groups["program"].ToString();
                    }
                    else if (type.Equals("Line"))
                    {
                        breakPoints.Add( new BreakPoint( currentProgram, Int32.Parse(groups["lineNumber"].ToString()), groups["lineText"].ToString()) );
                    }
                }
            }
            return true;
        }

        public static bool ExecuteList(CommandQueue commandQueue, string program, out List<BreakPoint> breakPoints, ICommunicationsContext context)
        {
            // When the command fails, the caller receives an empty list, never null.
            breakPoints = new List<BreakPoint>();

            if ( !Execute(commandQueue, "BREAK_LIST", program, out string response, context) )
            {
                return (false);
            }

            return ParseListResponse( response, out breakPoints );
        }


        public static bool ExecuteList( CommandQueue commandQueue, out List<BreakPoint> breakPoints, ICommunicationsContext context )
        {
            breakPoints = new List<BreakPoint>();
            // The bare BREAK_LIST form goes straight to the base executor, and its reply is parsed
            // the same way as the program-scoped one.
            if ( !Execute( commandQueue, "BREAK_LIST", out string response, context ) )
            {
                return (false);
            }
            return ParseListResponse( response, out breakPoints );
        }

        public static bool ExecuteReset(CommandQueue commandQueue, string program, ICommunicationsContext context)
        {
            return Execute(commandQueue, "BREAK_RESET", program, context);
        }

        public static bool ExecuteReset(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Bare BREAK_RESET with no program argument, sent through the base executor.
            return Execute(commandQueue, "BREAK_RESET", context);
        }
    }
}
