/*
 * Carries one debug command's details (command, stage, process, line, module) to listeners. Each
 * Raise method stamps the stage and passes this same instance to the given remote state, which
 * raises the event.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using Jalvador.CommunicationsLibrary;



    public class ProgramDebugCommandExecutionEventArgs : System.EventArgs
    {
        public DebugProgramCommandID CommandID { get; set; }

        public DebugProgramCommandStage CommandStage { get; set; }

        public int ProcessID { get; set; }

        public int CurrentLine { get; set; }

        public IProjectItemRemoteState CurrentModule { get; set; }

        /// <summary>
        /// The stage is written before the call, so handlers already see Starting; reusing the
        /// instance means a later RaiseCommandFailed overwrites it.
        /// </summary>
        public void RaiseCommandStarting(IProjectItemRemoteState prs)
        {
            CommandStage = DebugProgramCommandStage.Starting;
            prs.RaiseProgramDebugCommandExecution(this);
        }

        public void RaiseCommandFailed(IProjectItemRemoteState prs)
        {
            CommandStage = DebugProgramCommandStage.Failed;
            prs.RaiseProgramDebugCommandExecution(this);
        }
    }
}
