/*
 * Sends UNLOCK with the integer in parentheses, so 7 becomes UNLOCK(7), returning whether the base
 * Execute succeeded.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
	public class UNLOCK : Command
	{
		#region " Controller Commands "
		public static bool Execute(CommandQueue commandQueue, int lockValue, ICommunicationsContext context)
		{
			return Execute(commandQueue, String.Format("UNLOCK({0})", lockValue), context);
		}
		#endregion " Controller Commands "
	}
}
