/*
 * Builds LOCK commands: with a value it sends LOCK(n), such as LOCK(5); without one it sends a
 * bare LOCK and hands back the reply text.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
	public class LOCK : Command
	{
		#region " Controller Commands "
		public static bool Execute(CommandQueue commandQueue, int lockValue, ICommunicationsContext context)
		{
			return Execute(commandQueue, String.Format("LOCK({0})", lockValue), context);
		}

		public static bool ExecuteGetLockCode(CommandQueue commandQueue, out string response, ICommunicationsContext context)
		{
			return Execute(commandQueue, "LOCK", out response, context);
		}
		#endregion " Controller Commands "
	}
}
