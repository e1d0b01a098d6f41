namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator AUTORUN command
    /// </summary>
    public class AUTORUN : Command
    {
        /// <summary>
        /// Execute AUTORUN command
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Sends the bare command; the result only shows whether it was executed.
            return Execute(commandQueue, "AUTORUN", context);
        }
    }
}
