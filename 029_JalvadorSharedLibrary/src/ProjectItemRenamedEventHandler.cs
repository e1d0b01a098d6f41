namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Defines an event that is invoked when a project item is moved
	/// to a different folder or is renamed
	/// </summary>
	/// <param name="project">Project where the rename execution was performed</param>
	/// <param name="args">Specifics about the activity performed</param>
	public delegate void ProjectItemRenamedEventHandler(IProject project, ProjectItemRenamedEventArgs args);
}
