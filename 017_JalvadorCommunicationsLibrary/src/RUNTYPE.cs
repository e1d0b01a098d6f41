/*
 * Builds RUNTYPE commands with the program name quoted and autorun sent as 1 or 0. The longer
 * overload sends the process number only when autorun is set, so ("P", false, 3) gives RUNTYPE
 * "P",0,-1.
 */
namespace Jalvador.CommunicationsLibrary
{
	public class RUNTYPE : Command
	{
		#region " Controller Commands "
		public static bool Execute(CommandQueue commandQueue, string programName, bool autorun, int processNumber, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("RUNTYPE \"{0}\",{1},{2}", programName, autorun ? 1 : 0, autorun ? processNumber : -1), context);
		}

		public static bool Execute(CommandQueue commandQueue, string programName, bool autorun, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("RUNTYPE \"{0}\",{1}", programName, autorun ? 1 : 0), context);
		}
		#endregion " Controller Commands "
	}
}
