namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator COMMSTYPE command
    /// </summary>
    public class COMMSTYPE : Command
    {
        /// <summary>
        /// Execute COMMSTYPE command
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="slot"></param>
        /// <param name="moduleID"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, int slot, out int moduleID, ICommunicationsContext context)
        {
            moduleID = 0;

            // Attempt to execute 
            if (!Execute(commandQueue, $"?COMMSTYPE SLOT({slot})[0];", out string response, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(response))
            {
                return false;
            }

            return int.TryParse(response, out moduleID);
        }
    }
}
