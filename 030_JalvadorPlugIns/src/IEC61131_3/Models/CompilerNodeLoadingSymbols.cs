using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Turns the messages of the project database about a declarations text that could not be
    /// loaded into compile check entries of the program. A message is one line: an optional
    /// line number, written "(12)", "(12,4)" or "line 12", then an optional kind, "error" or
    /// "warning", then the text, the parts separated by colons. A message without a kind is an
    /// error; lines count from 1.
    /// </summary>
    public class CompilerNodeLoadingSymbols
    {
        /// <summary>
        /// The line base of the messages' line numbers.
        /// </summary>
        public const int MessageLineBase = 1;

        private static readonly Regex s_message = new Regex(
            @"^\s*(?:\(\s*(?<line>[0-9]+)\s*(?:,\s*(?<col>[0-9]+)\s*)?\)|line\s+(?<line>[0-9]+))?\s*:?\s*(?:(?<kind>error|warning)\b\s*:?)?\s*(?<text>.*?)\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// The container the program belongs to; its project is the entries'.
        /// </summary>
        public IECContainer Project { get; set; }

        /// <summary>
        /// The entries read so far.
        /// </summary>
        public ObservableCollection<BuildEntry> Entries { get; set; } = new ObservableCollection<BuildEntry>();

        /// <summary>
        /// Reads one message line of the program named; a blank line, or one with no text, adds
        /// nothing. Gives the entry added, null for none.
        /// </summary>
        public BuildEntry AddWarningOrError(string message, string programName)
        {
            if (string.IsNullOrWhiteSpace(message))
                return null;
            Match m = s_message.Match(message.Trim());
            string text = m.Success ? m.Groups["text"].Value : message.Trim();
            if (string.IsNullOrEmpty(text))
                return null;
            CompileCheckEntryType type = m.Success && string.Compare(m.Groups["kind"].Value, "warning", StringComparison.OrdinalIgnoreCase) == 0
                                         ? CompileCheckEntryType.Warning : CompileCheckEntryType.Error;
            int line = -1;
            int col = -1;
            if (m.Success && m.Groups["line"].Success)
                line = int.Parse(m.Groups["line"].Value, CultureInfo.InvariantCulture);
            if (m.Success && m.Groups["col"].Success)
                col = int.Parse(m.Groups["col"].Value, CultureInfo.InvariantCulture);

            BuildEntry entry = new BuildEntry(Project?.Project, MessageLineBase)
            {
                Type = type,
                Info = text,
                ProgramName = programName,
                Col = col,
            };
            if (Project != null)
                entry.ProjectName = Project.DisplayName;
            entry.SetLine(line, MessageLineBase);
            if (Entries == null)
                Entries = new ObservableCollection<BuildEntry>();
            Entries.Add(entry);
            return entry;
        }
    }
}
