/*
 * Builds an errors-list entry for a compile check: it records the entry type and message, the
 * program name, line, column and project display name, and gets its project and line base either
 * from the container or from a project given directly.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Build entry for the errors list.
    /// </summary>
    public class BuildEntry : CodeElement, ICompileCheckEntry, ILocationPresentation
    {
        public BuildEntry(CompileCheckEntryType type, string info, string file, int line, int codeLineBase, int pos, IECContainer container)
            : this(container.Project, codeLineBase)
        {
            Type = type;
            Info = info;
            ProgramName = file;
            SetLine(line, codeLineBase);
            Col = pos;
            ProjectName = container.DisplayName;
        }

        public BuildEntry(IProject project, int lineBase) : base(project, lineBase)
        {
        }

        public CompileCheckEntryType Type { get; set; }
        public string Info { get; set; }
    }
}
