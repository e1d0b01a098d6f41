
/*
 * Reads a drive value at an address for one axis. The address is written as '$' plus upper-case
 * hex, so 4096 becomes $1000. One overload also asks for a fixed number of decimal places.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class DRIVE_READ : Command
    {
        public static bool Execute(CommandQueue commandQueue, int address, int axis, int numFractionDigits, out string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("?DRIVE_READ(${0:X}) AXIS({1})[{2}];", address, axis, numFractionDigits), out value, context);
        }

        public static bool Execute(CommandQueue commandQueue, int address, int axis, out string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("?DRIVE_READ(${0:X}) AXIS({1});", address, axis), out value, context);
        }
    }
}
