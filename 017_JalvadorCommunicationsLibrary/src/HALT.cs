/*
 * Sends the bare HALT command and returns whether the base Execute succeeded.
 */
namespace Jalvador.CommunicationsLibrary
{
	public class HALT : Command
	{
		#region " Controller Commands "
		public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
		{
			return Execute(commandQueue, "HALT", context);
		}
		#endregion " Controller Commands "
	}
}
