using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    #region Program Warning
    /// <summary>
    /// Build result entry for a warning. DocumentLocation is not set by the constructor and stays
    /// null until assigned.
    /// </summary>
    public class ProgramWarning : ProgramBuildResultEntry
    {
        /// <summary>
        /// Location of the warning in a form of SnippetHelper.CodeLocationPart with appended Nullable<int></int>
        /// </summary>
        public object DocumentLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Passes line, text and code to the base unchanged.
        /// </summary>
        public ProgramWarning(int line, string errorText, int errorCode):
            base(line, errorText, errorCode)
        {}

    }
    #endregion
}
