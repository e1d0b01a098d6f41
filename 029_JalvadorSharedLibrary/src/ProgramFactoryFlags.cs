namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Main is 0, so it cannot be tested with a bit mask. Check for it with equality.
	/// </summary>
	public enum ProgramFactoryFlags
	{
		Main = 0,
		Sub = 1,
		Block = 2,
		Startup = 4,
		UpdateExisting = 8,
		/// <summary>The IEC plug-in's: the new program's variables also go to the global defines (this build's own value).</summary>
		AddToGlobalDefines = 16,
		/// <summary>The IEC plug-in's names for the flags above.</summary>
		SubProgram = Sub,
		Udfb = Block,
		Overwrite = UpdateExisting,
		/// <summary>
		/// Open the created program in its editor; this build's own value.
		/// </summary>
		OpenProgram = 32,
		/// <summary>The IEC plug-in's name: a program of the same name is overwritten.</summary>
		OverWriteName = UpdateExisting
	}
}
