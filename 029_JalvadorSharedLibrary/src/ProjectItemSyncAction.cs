namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// The action chosen for one item when the project and the controller are synchronised.
	/// </summary>
	public enum ProjectItemSyncAction
	{
		Undefined,
		Ignore,
		CopyToController,
		CopyToProject,
		Remove,
		Merged
	}
}
