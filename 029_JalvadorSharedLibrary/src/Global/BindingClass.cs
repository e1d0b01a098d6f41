namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// The broad class of a variable binding.
	/// </summary>
	public enum BindingClass
	{
		None,
		Table,
		VR,
		IO,
		Global,
		Unknown
	}
}
