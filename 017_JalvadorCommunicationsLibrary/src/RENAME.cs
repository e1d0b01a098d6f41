/*
 * Sends RENAME with both names in double quotes, for example RENAME "A" "B", passing "OK" to the
 * base Execute as well.
 */
namespace Jalvador.CommunicationsLibrary
{
	public class RENAME : Command
	{
		#region " Controller Commands "
		public static bool Execute(CommandQueue commandQueue, string fromName, string toName, ICommunicationsContext context)
		{
			return Command.Execute(commandQueue, string.Format("RENAME \"{0}\" \"{1}\"", fromName, toName), "OK", context);
		}
		#endregion " Controller Commands "
	}
}
