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
		ChildrenOnly,
		ContentAndChildren,
	}
}
