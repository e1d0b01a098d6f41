namespace Jalvador.CommunicationsLibrary
{
	public class RAPIDSTOP : Command
	{
		/// <summary>
		/// The numbers are sent as the argument of RS, so they must keep their values.
		/// </summary>
		public enum Mode_t
		{
			MTYPEOnly = 0,
			BufferredNoPMOVE = 1,
			BufferredAndPMOVE = 2,
			Enabled = 3,		// this build's own value (the stop the controller's run command asks for; nothing gives its number)
			CancelMove = 4		// this build's own value (the robot service's stop that cancels the moves; nothing gives its number)
		}

		#region " Controller Commands "
		/// <summary>
		/// Sends RS with no argument and lets the controller choose its default mode.
		/// </summary>
		public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
		{
			return Execute(commandQueue, "RS", context);
		}

		public static bool Execute(CommandQueue commandQueue, Mode_t mode, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("RS({0})", (int)mode), context);
		}
		#endregion " Controller Commands "
	}
}
