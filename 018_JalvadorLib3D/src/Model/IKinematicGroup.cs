namespace Jalvador.Lib3D.Model
{
	public interface IKinematicGroup
	{
		/// <summary>
		/// Setting Owner re-parents the group. A null owner marks a top-level group.
		/// </summary>
		IKinematicGroup Owner { get; set; }			// owner group.  Can be null if part of ISpatialDocument/ ISpatialLibrary
		string Name { get; }						// optional name
		Joint Root { get; }							// joint root hierarchy		
		/// <summary>
		/// Call this after any joint change under Root so the group can rebuild its derived state.
		/// </summary>
		void UpdateConstruct();						// called when any joints in group are added/removed/modified
	}
}
