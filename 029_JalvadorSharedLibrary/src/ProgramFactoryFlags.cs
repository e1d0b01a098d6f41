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
		/// <summary>
		/// Open the created program in its editor; this build's own value.
		/// </summary>
		OpenProgram = 16
	}
}
