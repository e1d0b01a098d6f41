/*
 * Describes a process running on the controller as seen while debugging: its id, step state and
 * line, whether it is dead or in error, and the modules it runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// This is INOT the document editor debug interface. see IDocumentDebug
    /// </summary>
    public interface IRunningProcess : INotifyPropertyChanged
    {
        bool InStepMode
        {
            get;
        }

        int ProcessID
        {
            get;
        }

        int StepLine
        {
            get;
        }

        /// <summary>
        /// Dead if thread not exists anymore
        /// </summary>
        bool IsDead
        {
            get;
        }

        bool IsInErrorState
        {
            get;
        }

        IProjectItemRemoteState MainModule
        {
            get;
        }
        IProjectItemRemoteState StepModule
        {
            get;
        }

        bool HasModule(IProjectItemRemoteState rs);

        /// <summary>
        /// Looks up a variable by module, function and name, with array indices for elements;
        /// checkIfValid defaults to true, valueOnlyInStepMode to false, and activeModifier to none.
        /// </summary>
        IProcessVariable GetVariable(string moduleName, string functionName, string name, IEnumerable<ArrayIndexProvider> arrayIndeces, bool checkIfValid = true, bool valueOnlyInStepMode = false, Func<Jalvador.CommunicationsLibrary.ICommunicationsContext, int> activeModifier = null);
    }
}
