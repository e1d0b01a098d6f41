/*
 * Sends a COPY command with the source and destination names in double quotes, passing "OK" to the
 * base Execute as well.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
	public class COPY : Command
	{
		#region " Controller Commands "
		public static bool Execute(CommandQueue commandQueue, string fromName, string toName, ICommunicationsContext context)
		{
			return Command.Execute(commandQueue, String.Format("COPY \"{0}\" \"{1}\"", fromName, toName), "OK", context);
		}
		#endregion " Controller Commands "
	}
}
