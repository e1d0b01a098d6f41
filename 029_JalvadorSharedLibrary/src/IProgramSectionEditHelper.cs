using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Edits named sections of one program's text; dispose it when done, and call SaveChanges to
    /// keep edits, since IsModified reports unsaved changes.
    /// </summary>
    public interface IProgramSectionEditHelper : IDisposable
    {
        string ProgramName
        {
            get;
        }

        bool IsModified
        {
            get;
        }

        bool ProgramExists
        {
            get;
        }

        string[] GetSectionContent(string sectionName);
        void SetSectionContent(string sectionName, IEnumerable<string> newContent);
        /// <summary>
        /// This overload places the new content at the given line instead of the default position.
        /// </summary>
        void SetSectionContent(string sectionName, IEnumerable<string> newContent, int _insertPositionLine);
        void SetSectionContent(string sectionName, string newContent);
        /// <summary>
        /// Returns whether a section was actually removed, so a missing section name is reported
        /// rather than thrown.
        /// </summary>
        bool RemoveSection(string sectionName);
        /// <summary>
        /// The variables the section declares ("DIM a, b AS TYPE" lines), names by type.
        /// </summary>
        Dictionary<string, HashSet<string>> GetVariables(string sectionName);
        /// <summary>
        /// Replaces the section with one "DIM names AS type" line per type.
        /// </summary>
        void SetVariables(Dictionary<string, HashSet<string>> variables, string sectionName);
        void SaveChanges();
    }
}
