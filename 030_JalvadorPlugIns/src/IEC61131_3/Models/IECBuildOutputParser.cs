using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Turns a build of an IEC project into the entries of the compile check list: the entries
    /// the checks add directly, and those of the compiler's message lines. A message line is
    /// "location: error: text" or "location: warning: text", the location as CompilerNode writes
    /// it; the closing line "n error(s), m warning(s)" gives the compiler's own count. Other lines
    /// are progress and are left out.
    /// </summary>
    public class IECBuildOutputParser
    {
        private static readonly Regex s_message = new Regex(@"^\s*(?<location>.*?)\s*:\s*(?<kind>error|warning)\s*:\s*(?<text>.*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex s_summary = new Regex(@"^\s*(?<errors>[0-9]+)\s+error\(s\)\s*,\s*(?<warnings>[0-9]+)\s+warning\(s\)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private readonly IECContainer _container;
        private readonly List<string> _lines = new List<string>();
        private readonly List<BuildEntry> _entries = new List<BuildEntry>();
        private int _reportedErrors;

        public IECBuildOutputParser(IECContainer container)
        {
            _container = container;
        }

        public bool HasErrors
        {
            get { return _entries.Any(e => e.Type == CompileCheckEntryType.Error); }
        }

        /// <summary>
        /// A line of the compiler's output, read by ParseOutput.
        /// </summary>
        public void AddLine(string line)
        {
            if (line != null)
                _lines.Add(line);
        }

        /// <summary>
        /// An entry found by a check; false when it is an error.
        /// </summary>
        public bool AddDirectEntry(BuildEntry entry)
        {
            if (entry == null)
                return true;
            _entries.Add(entry);
            return entry.Type != CompileCheckEntryType.Error;
        }

        /// <summary>
        /// Reads the lines added. A failed build that no line explains gets one error entry of its
        /// own, so that a failure is never without an error.
        /// </summary>
        public void ParseOutput(bool result)
        {
            int errors = 0;
            foreach (string line in _lines)
            {
                Match summary = s_summary.Match(line);
                if (summary.Success)
                {
                    _reportedErrors = int.Parse(summary.Groups["errors"].Value, CultureInfo.InvariantCulture);
                    continue;
                }
                Match m = s_message.Match(line);
                if (!m.Success)
                    continue;
                CompileCheckEntryType type = string.Compare(m.Groups["kind"].Value, "error", StringComparison.OrdinalIgnoreCase) == 0
                                             ? CompileCheckEntryType.Error : CompileCheckEntryType.Warning;
                _entries.Add(CreateEntry(type, m.Groups["text"].Value.Trim(), m.Groups["location"].Value));
                if (type == CompileCheckEntryType.Error)
                    errors++;
            }
            _lines.Clear();
            if ((!result || _reportedErrors > errors) && !HasErrors)
            {
                _entries.Add(new BuildEntry(CompileCheckEntryType.Error, Localizable.StrUnknownBuildError, _container.DisplayName, -1, -1, -1, _container)
                             { ElementTarget = CodeElement.Target.None });
            }
        }

        /// <summary>
        /// An entry at the location of the message, in the line base of the program's language; a
        /// location that is not one names the project.
        /// </summary>
        private BuildEntry CreateEntry(CompileCheckEntryType type, string text, string location)
        {
            CodeElement place = new CodeElement(_container, 0);
            if (!CompilerNode.ParseCodeLocation(location, 0, place))
            {
                return new BuildEntry(type, string.IsNullOrEmpty(location) ? text : location + ": " + text, _container.DisplayName, -1, -1, -1, _container)
                       { ElementTarget = CodeElement.Target.None };
            }
            IECObjectPOU program = _container.FindProgram(place.ProgramName);
            int lineBase = program != null ? program.CodeLineBase : 0;
            BuildEntry entry = new BuildEntry(type, text, place.ProgramName, place.GetLine(0) < 0 ? -1 : place.GetLine(0) + lineBase, lineBase, place.Col, _container);
            entry.ElementTarget = CodeElement.Target.Program;
            entry.IsSFCChild = place.IsSFCChild;
            entry.SFCChildType = place.SFCChildType;
            entry.SFCChildID = place.SFCChildID;
            entry.Instance = place.Instance;
            return entry;
        }

        /// <summary>
        /// Adds the entries found, direct ones first.
        /// </summary>
        public void FillEntries(Collection<BuildEntry> entries)
        {
            foreach (BuildEntry entry in _entries)
                entries.Add(entry);
        }
    }
}
