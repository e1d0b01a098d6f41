using System;

namespace jalvador.U2N
{
	/// <summary>
	/// What a native property's value type is, beyond its name.
	/// </summary>
	[Flags]
	internal enum U2N_KnownType
	{
		None = 0,
		/// <summary>The value is one of the property's own enum members.</summary>
		Enum = 1,
		/// <summary>With Enum: the members are bit flags.</summary>
		Flags = 2,
	}
}
