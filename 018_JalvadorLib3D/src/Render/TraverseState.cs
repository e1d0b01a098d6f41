namespace Jalvador.Lib3D.Render
{
	public delegate TraverseState TraverseContentDelegate ( IRenderTarget content );

	public enum TraverseState
	{
		/// <summary>
		/// Skip leaves out the target and all of its children. ChildrenOnly passes over the target
		/// but still visits its children.
		/// </summary>
		Skip,
		None = Skip,
		ChildrenOnly,
		ContentAndChildren,
		/// <summary>
		/// ContentOnly visits the target but none of its children.
		/// </summary>
		ContentOnly,
		// names the picking filters use
		Stop = ContentOnly,
		Active = ContentAndChildren,
		Continue = ContentAndChildren,
		Descend = ContentAndChildren,
		ChildrenAndSelf = ContentAndChildren,
		Inactive = ChildrenOnly,
		SelectedSkip = Skip,
	}
}
