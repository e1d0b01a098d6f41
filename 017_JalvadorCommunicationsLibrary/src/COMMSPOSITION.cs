namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator COMMSPOSITION command
    /// </summary>
    public class COMMSPOSITION : Command
    {
        /// <summary>
        /// Execute COMMSPOSITION command
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="slot"></param>
        /// <param name="commBus"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, int slot, out int commBus, ICommunicationsContext context)
        {
            commBus = 0;

            // Attempt to execute 
            if (!Execute(commandQueue, $"?COMMSPOSITION SLOT({slot})[0];", out string response, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(response))
            {
                return false;
            }

            return int.TryParse(response, out commBus);
        }
    }
}
