/*
 * Wraps a command line in a quoted EXECUTE command and sends it through the inherited
 * Command.Execute, returning its result. ExecuteParse sends the same text with a trailing ,0
 * argument.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class EXECUTE : Command
    {
        /// <summary>
        /// Doubles each quote so the text can sit inside a quoted literal: a"b becomes a""b. Null
        /// or empty input is returned unchanged.
        /// </summary>
        public static string EncodeQuotes(string cmd)
        {
            if (!string.IsNullOrEmpty(cmd))
            {
                return cmd.Replace("\"", "\"\"");
            }

            return cmd;
        }

        public static bool Execute(CommandQueue commandQueue, string command, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("EXECUTE \"{0}\"", EncodeQuotes(command)), context);
        }

        public static bool ExecuteParse(CommandQueue commandQueue, string command, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("EXECUTE \"{0}\",0", EncodeQuotes(command)), context);
        }
    }
}
