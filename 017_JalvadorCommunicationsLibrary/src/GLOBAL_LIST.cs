/*
 * Reads the controller's global variables with LIST_GLOBAL, either all of them or a range given by
 * offset and length, and parses the reply into name and value pairs. On failure the out list is
 * empty rather than null. The parser walks the reply lines in order and marks every entry after a
 * 'Constant Value' heading as a constant, so entries before that heading count as ordinary
 * globals.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    public class GLOBAL_LIST : Command
    {
        static readonly Regex s_regexConstants_Value = new Regex(@"Constant\s+Value", RegexOptions.Compiled | RegexOptions.IgnoreCase
            | RegexOptions.Singleline);

        /// <summary>
        /// The name is any run of letters, digits, underscores or hyphens followed by whitespace,
        /// which the parser trims. The value is an unsigned decimal with an optional fraction and
        /// exponent; for example, 'SPEED  1.5e3' gives SPEED and 1.5e3.
        /// </summary>
        static readonly Regex s_regexName = new Regex(@"(?<name>[a-zA-Z0-9_-]*\s+)(?<value>(\d+(\.[0-9]+)?|\.[0-9]+)([eE][+-]?[0-9]+)?)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public class GlobalInfo
        {
            #region Constructor
            public GlobalInfo(string name, string value, bool isConstant)
            {
                Name = name;
                Value = value;
                IsConstant = isConstant;
            }
            #endregion //Constructor

            #region Properties
            public string Name { get; private set; }
            public string Value { get; private set; }
            public bool IsConstant { get; private set; }
            #endregion //Properties
        }


        #region Static Methods
        /// <summary>
        /// Gets all globals
        /// </summary>
        /// <returns>success or failure</returns>
        public static bool Execute(CommandQueue commandQueue, out IEnumerable<GlobalInfo> globalInfos, ICommunicationsContext context)
        {
            string response = string.Empty;
            if (!Command.Execute(commandQueue, "LIST_GLOBAL", out response, context))
            {
                globalInfos = Enumerable.Empty<GlobalInfo>();
                return false;
            }

            globalInfos = ParseResponse(response);
            return true;
        }

        /// <summary>
        /// Gets a range of globals from the controller
        /// </summary>
        /// <returns>success or failure</returns>
        public static bool Execute(CommandQueue commandQueue, int offset, int length, out IEnumerable<GlobalInfo> globalInfos, ICommunicationsContext context)
        {
            string response = string.Empty;
            // Sends, for example, LIST_GLOBAL 10,5 for offset 10 and length 5.
            if (!Command.Execute(commandQueue, $"LIST_GLOBAL {offset},{length}", out response, context))
            {
                globalInfos = Enumerable.Empty<GlobalInfo>();
                return false;
            }

            globalInfos = ParseResponse(response);
            return true;
        }

        private static List<GlobalInfo> ParseResponse(string response)
        {
            string[] entries = response.Split(new char[] { '\r', '\n' });

            List<GlobalInfo> globalInfos = new List<GlobalInfo>();
            bool isNextLineAnEntry = false;
            // Starts at index 2, skipping the first two pieces of the split; with CR LF line ends
            // these are the first line and the empty piece after it.
            for (int i = 2; i < entries.Length; i++)
            {
                try
                {
                    string entry = entries[i];
                    Match match;

                    match = s_regexConstants_Value.Match(entry);
                    if (match.Success)
                    {
                        // The flag is never cleared, and i++ also skips the piece right after the
                        // heading, before the loop's own increment.
                        isNextLineAnEntry = true;
                        i++;
                        continue;
                    }

                    // A failed match adds no entry, so blank lines from the CR/LF split are
                    // skipped.
                    match = s_regexName.Match(entry);
                    if (!match.Success)
                        continue;
                    globalInfos.Add(
                        new GlobalInfo(
                            match.Groups["name"].Value.Trim() /*remove trailing space */,
                            match.Groups["value"].Value,
                            isNextLineAnEntry)
                        );
                }
                catch (Exception)
                {
                }
            }
            // Entries are returned in reply order.
            return globalInfos;
        }
        #endregion //Static Methods
    }
}
