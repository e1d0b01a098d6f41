/*
 * Turns an MpeMode_t into an MPE(n) command and sends it on channel0 through the channel-taking
 * Command.Execute overload: off is MPE(0), tool is MPE(4) and sync is MPE(5).
 */
namespace Jalvador.CommunicationsLibrary
{
    public class MPE : Command
    {
        public enum MpeMode_t
        {
            MpeModeOff,
            MpeModeTool,
            MpeModeSync,
            MpePacketMode,

            // Channel mode as MpeProtocol names it: the tool mode, with or without sync
            MpeModeChannel = MpeModeTool,
            /// <summary>
            /// These aliases share the values of the tool and sync modes, so the switch sends
            /// MPE(4) and MPE(5) for them.
            /// </summary>
            MpeModeChannelSync = MpeModeSync
        };

        public static bool Execute(CommandQueue commandQueue, MpeMode_t mpeMode, ICommunicationsContext context)
        {
            string command;
            switch (mpeMode)
            {
                case MpeMode_t.MpeModeOff:
                    command = "MPE(0)";
                    break;
                case MpeMode_t.MpeModeTool:
                    command = "MPE(4)";
                    break;
                case MpeMode_t.MpeModeSync:
                    command = "MPE(5)";
                    break;
                // Packet mode has no command string here and returns false without sending.
                case MpeMode_t.MpePacketMode:
                    return false;
                default:
                    return false;
            }

            return Command.Execute(commandQueue, Channel_t.channel0, command, context);
        }
    }
}
