/*
 * Queries READ_OP for a single address or an address range and turns the first element of the
 * reply into a bitmap or a flag. Each overload returns false on a failed send, an empty reply or
 * text that does not parse, and leaves the output at 0 or false.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class READ_OP : Command
    {
        /// <summary>
        /// Range forms: the reply is parsed as a decimal integer. A value too large for the type
        /// (over 32 bits for uint, over 64 for ulong) fails the parse.
        /// </summary>
        public static bool Execute(CommandQueue commandQueue, int startAddress, int endAddress, out ulong bitmap, ICommunicationsContext context)
        {
            bitmap = 0;
            string str;
            if (!Execute(commandQueue, string.Format("?READ_OP({0},{1})[0];", startAddress, endAddress), out str, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            return ulong.TryParse(str, out bitmap);
        }

        public static bool Execute(CommandQueue commandQueue, int startAddress, int endAddress, out uint bitmap, ICommunicationsContext context)
        {
            bitmap = 0;
            string str;
            if (!Execute(commandQueue, string.Format("?READ_OP({0},{1})[0];", startAddress, endAddress), out str, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            return uint.TryParse(str, out bitmap);
        }

        public static bool Execute(CommandQueue commandQueue, int address, out bool value, ICommunicationsContext context)
        {
            value = false;
            string str;
            if (!Execute(commandQueue, string.Format("?READ_OP({0})[0];", address), out str, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            // Any nonzero integer counts as set: 2 gives true, and 0 gives false.
            if (!int.TryParse(str, out var v))
            {
                return false;
            }

            value = (v != 0);
            return true;
        }
    }
}
