
/*
 * Writes a value to a drive address on one axis. The address is sent as '$' plus upper-case hex.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class DRIVE_WRITE : Command
    {
        public static bool Execute(CommandQueue commandQueue, int address, int axis, string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("DRIVE_WRITE(${0:X},{1}) AXIS({2})", address, value, axis), context);
        }
    }
}
