/*
 * Sends DATUM with the integer mode in parentheses, so mode 2 becomes DATUM(2), and returns the
 * base Execute result.
 */
namespace Jalvador.CommunicationsLibrary
{
	public class DATUM : Command
	{
		#region " Controller Commands "
        public static bool Execute(CommandQueue commandQueue, int mode, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("DATUM({0})", mode), context);
        }
		#endregion " Controller Commands "
    }
}
