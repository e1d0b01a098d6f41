/*
 * Splits the lines of a program's standard section into named subsections, lets callers read or
 * replace a subsection by name, and rebuilds the section text from them. A subsection starts at a
 * comment line whose text is exactly one of the known names, ignoring case and surrounding
 * whitespace, and runs until the next such line. GetCode writes each non-empty subsection back
 * under a header of that same form, so its output parses back into the same subsections.
 */
using System.Collections.Generic;

namespace Jalvador.MotionPerfect.StartupProgram
{
    class StartupProgramStandardSectionProxy
    {
        private static Dictionary<string, StartupProgramStandardSectionProxy> _instances = new Dictionary<string, StartupProgramStandardSectionProxy>();

        /// <summary>
        /// Subsections in the order they were found; ones created by SetSectionContent are
        /// appended, and GetCode emits them in this order.
        /// </summary>
        private List<Section> _sections = new List<Section>();
        /// <summary>
        /// Only these names start a subsection; a comment naming anything else stays in the current
        /// subsection as ordinary content.
        /// </summary>
        private static string[] KnownSections = new[] { "Axis Parameters", "Variables", "TABLE DATA" };

        /// <summary>
        /// Null content gives a proxy with no subsections.
        /// </summary>
        public StartupProgramStandardSectionProxy(IEnumerable<string> content)
        {
            _sections = new List<Section>();
            if (content != null)
            {
                Section section = null;
                foreach (string line in content)
                {
                    int commentStart = GetTagPosition(line);

                    if (commentStart >= 0)
                    {
                        bool gotKnown = false;
                        foreach (string sectionName in KnownSections)
                        {
                            if (MatchTag(line, commentStart, sectionName))
                            {
                                section = new Section(sectionName);
                                _sections.Add(section);
                                gotKnown = true;
                                break;
                            }
                        }
                        if (gotKnown) continue;
                    }

                    // Lines before the first known header belong to no subsection and are dropped;
                    // header lines themselves are never stored as content.
                    if (section != null)
                    {
                        section.Content.Add(line);
                    }
                }
            }

            // sections can't be duplicated - keep the last one and empty the earlier ones

            for (int i = 0; i < _sections.Count - 1; i++)
            {
                // Example: Variables, Axis Parameters, Variables leaves the first Variables empty
                // and renamed. FindSection then returns the last one, and GetCode skips the
                // emptied one.
                for (int j = i + 1; j < _sections.Count; j++)
                {
                    if (string.Compare(_sections[i].Name, _sections[j].Name, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _sections[i].Content.Clear();
                        _sections[i].Name += "(removed as duplicate)";
                        break;
                    }
                }
            }
        }

        class Section
        {
            public string Name;
            public List<string> Content = new List<string>();
            public Section(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// Case-insensitive, first match wins. After the constructor's duplicate pass, at most one
        /// subsection can match a given name.
        /// </summary>
        private Section FindSection(string sectionName)
        {
            foreach (var section in _sections)
            {
                if (string.Compare(section.Name, sectionName, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return section;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a copy of the lines, or null when no subsection has that name.
        /// </summary>
        public string[] GetSectionContent(string sectionName)
        {
            var section = FindSection(sectionName);
            if (section == null) return null;
            return section.Content.ToArray();
        }

        /// <summary>
        /// Creates the subsection if it is missing. Null or empty content leaves it empty, and
        /// GetCode then omits it, so passing null removes a subsection from the output.
        /// </summary>
        public void SetSectionContent(string sectionName, IEnumerable<string> content)
        {
            Section section = FindSection(sectionName);

            if (section == null)
            {
                section = new Section(sectionName);
                _sections.Add(section);
            }

            section.Content.Clear();
            if (content != null)
            {
                section.Content.AddRange(content);
            }
        }

        public List<string> GetCode()
        {
            List<string> code = new List<string>();
            foreach (var section in _sections)
            {
                if (section.Content.Count > 0)
                {
                    // A blank separator is added only when the previous line is not already blank,
                    // so sections never get two blank lines from this step.
                    if (code.Count != 0 && !string.IsNullOrWhiteSpace(code[code.Count - 1]))
                    {
                        code.Add(string.Empty);
                    }
                    // The header "' Name" is the form that GetTagPosition and MatchTag recognise
                    // when this text is parsed again.
                    code.Add("' " + section.Name);
                    code.AddRange(section.Content);
                }
            }
            return code;
        }

        /// <summary>
        /// Returns the index of the first non-whitespace character after a leading apostrophe, or
        /// -1 if the line is not a comment or the comment is blank. Example: "  '  Variables" gives
        /// 5.
        /// </summary>
        private static int GetTagPosition(string line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                if (!char.IsWhiteSpace(line, i))
                {
                    if (line[i] == '\'')
                    {
                        i++;
                        for (; i < line.Length; i++)
                        {
                            if (!char.IsWhiteSpace(line[i]))
                            {
                                return i;
                            }
                        }
                        return -1;
                    }
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Compares the tag at start without regard to case, then requires only whitespace after
        /// it, so "' Variables extra" is not a header.
        /// </summary>
        private static bool MatchTag(string line, int start, string tag)
        {
            if (string.Compare(line, start, tag, 0, tag.Length, true) == 0)
            {
                int lineLength = line.Length;
                for (int i = start + tag.Length; i < lineLength; i++)
                {
                    if (!char.IsWhiteSpace(line[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
