namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// The structural category of a data type.
	/// </summary>
	public enum TypeGroup
	{
		Basic,
		Enum,
		BitField,
		Structure,
		Union
	}
}
