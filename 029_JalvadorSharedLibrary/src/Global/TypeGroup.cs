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
		Union,
		// groups the global data editors name: an unknown type, a module's structure or class,
		// motion types and custom types
		Unknown,		// this build's own value
		ModuleStruct,	// this build's own value
		ModuleClass,	// this build's own value
		Motion,			// this build's own value
		Custom			// this build's own value
	}
}
