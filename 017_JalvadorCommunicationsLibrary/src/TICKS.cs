namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator TICKS command
    /// </summary>
    public class TICKS : Command
    {
        /// <summary>
        /// Execute TICKS command
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="ticksValue"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, out long ticksValue, ICommunicationsContext context)
        {
            ticksValue = 0;

            // The string must be non-empty and parse as a long; the count is read as 64 bits.
            if (!Execute(commandQueue, "?TICKS[0];", out string sRes, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(sRes))
            {
                return false;
            }

            return long.TryParse(sRes, out ticksValue);
        }
    }
}
