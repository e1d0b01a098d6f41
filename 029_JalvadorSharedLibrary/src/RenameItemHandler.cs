namespace Jalvador.SharedLibrary
{
	//	Bubbling a rename 'up' to an observer of a sub-item.
	//	Used to inform parents that a child item has been renamed.

	/// <summary>
	/// Defines the handler that is executed after an item is renamed in the system.
	/// </summary>
	/// <param name="oldName">Original item name</param>
	/// <param name="newName">Name after rename occurred</param>
	public delegate void RenameItemHandler(string oldName, string newName);
}
