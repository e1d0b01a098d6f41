/*
 * Sends COMPILE through the base executor together with CommandQueue.runErrorExpression.
 */
namespace Jalvador.CommunicationsLibrary
{
	public class COMPILE : Command
	{
		public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
		{
			return COMPILE.Execute(commandQueue, "COMPILE", CommandQueue.runErrorExpression, context);
		}
	}
}
