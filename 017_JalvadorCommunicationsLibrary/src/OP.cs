/*
 * Sends OP(address,1) for true or OP(address,0) for false through the base executor.
 */
namespace Jalvador.CommunicationsLibrary
{
	public class OP : Command
	{
		public static bool Execute(CommandQueue commandQueue, int address, bool value, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("OP({0},{1})", address, value ? 1 : 0), context);
		}
	}
}
