namespace Jalvador.SharedLibrary
{
    using System.Collections.Generic;

    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.EDPROG;


    /// <summary>
    /// Interface which return a list of program parameters
    /// </summary>
    public interface IProgramVariablesList
    {
        /// <summary>
        /// Both out values are set by every call; errorMessage carries the failure reason when no
        /// variables can be read.
        /// </summary>
        IEnumerable<VariableEntry> GetVariables(out string token, out string errorMessage, ICommunicationsContext context);

        /// <summary>
        /// Returns a sequence because one name can match more than one entry.
        /// </summary>
        IEnumerable<VariableEntry> GetVariable(string name, ICommunicationsContext context);
    }
}
