using System;

using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The controller's view of a project item, separate from the local copy.
    /// </summary>
    public interface IProjectItemRemoteState : IProjectItemBase
    {
        ProgramType_t Type
        {
            get;
        }

        IController Controller
        {
            get;
        }

        /// <summary>
        /// For Task programs indicated whether any task is currently running program
        /// </summary>
        bool IsRunning
        {
            get;
        }

        bool IsEditable
        {
            get;
        }

        void Remove();

        /// <summary>
        /// Controller state is invalid (ie. need update on download)
        /// </summary>
        void InvalidateCompiledState();

        event ProgramRemoteStateEventHandler NotifyApplyCodeChanges;
        /// <summary>
        /// The Raise methods let callers other than the implementer fire these events.
        /// </summary>
        void RaiseNotifyApplyCodeChangesEvent(object sender);

        event ProgramDebugCommandExecutionEventHandler NotifyDbgCommandExecution;
        void RaiseProgramDebugCommandExecution(ProgramDebugCommandExecutionEventArgs args);
    }
}
