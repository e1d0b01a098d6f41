/*
 * Translates a LoadProjectMode_t into the command text LOAD_PROJECT(0), (1) or (2), in declaration
 * order, and sends it through Command.Execute on the queue.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class LOAD_PROJECT: Command
    {
        public enum LoadProjectMode_t
        {
            dedicatedChannel,
            channelMinusOneEraseFirst,
            channelMinusOneAppend
        };

        public static bool Execute(CommandQueue commandQueue, LoadProjectMode_t loadProjectMode, ICommunicationsContext context)
        {
            string command;
            switch (loadProjectMode)
            {
                case LoadProjectMode_t.dedicatedChannel:
                command = "LOAD_PROJECT(0)";
                break;
                case LoadProjectMode_t.channelMinusOneEraseFirst:
                command = "LOAD_PROJECT(1)";
                break;
                case LoadProjectMode_t.channelMinusOneAppend:
                command = "LOAD_PROJECT(2)";
                break;
                // A value outside the three named modes, such as a cast integer, returns false
                // without sending anything.
                default:
                    return false;
            }

            return Command.Execute(
                commandQueue, command, context);
        }
    }
}
