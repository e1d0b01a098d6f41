namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Is fired when sliding through debugging steps. Is fired AFTER the execution of the command, in all cases except
	/// Continue.
	/// </summary>
	public delegate void ProgramDebugCommandExecutionEventHandler(IProjectItemRemoteState p, ProgramDebugCommandExecutionEventArgs args);
}
