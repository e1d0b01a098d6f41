/*
 * Sends the bare STORE command through the base Execute and returns its success flag.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class STORE : Command
    {
        #region " Controller Commands "
        public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Execute(commandQueue, "STORE", context);
        }
        #endregion " Controller Commands "
    }
}
