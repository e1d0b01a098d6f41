namespace Jalvador.SharedLibrary
{

	/// <summary>
	/// Defines task variables associated with a program
	/// </summary>
	public struct ProgramTaskDescriptor
	{
		/// <summary>
		/// The task variable name. For example VRin[i]
		/// </summary>
		public string VariableName;

		/// <summary>
		/// The depth of the task. For example if the task is running a subroutine
		/// which itself runs other subroutines the depth would be incremented
		/// </summary>
		public int Depth;

		/// <summary>
		/// The index value of the task variable
		/// </summary>
		public int IndexValue;

		/// <summary>
		/// Get the program the task is running
		/// </summary>
		public IProjectItemRemoteState Program;
	}
}
