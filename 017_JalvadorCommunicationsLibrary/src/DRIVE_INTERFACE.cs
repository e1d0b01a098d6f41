
/*
 * Sends DRIVE_INTERFACE with the slot and the value as its two arguments, and reports whether it
 * succeeded.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class DRIVE_INTERFACE : Command
    {
        public static bool Execute(CommandQueue commandQueue, int slot, int value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("DRIVE_INTERFACE({0},{1})", slot, value), context);
        }
    }
}
