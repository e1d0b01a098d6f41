namespace Jalvador.MotionPerfect.ProjectCheck
{
	using Jalvador.CommunicationsLibrary;

	/// <summary>
	/// The program entry of a check's project item, carrying the check so a CRC result can be
	/// written back to it.
	/// </summary>
	public class ProgramEntryEx : ProgramProtocol.ProgramEntry
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProgramEntryEx" /> class.
		/// </summary>
		/// <param name="check">A check with a project item.</param>
		public ProgramEntryEx(ProgramCheckItem check)
			: base(check.ProjectItem.Descriptor.CreateProgramEntry(check.ProjectItem))
		{
			this.Check = check;
		}

		/// <summary>
		/// Gets the check.
		/// </summary>
		public ProgramCheckItem Check { get; private set; }
	}
}
