/*
 * Reads and writes a numbered VR value. ExecuteGet sends a ?VR(n); query and parses the reply in
 * the invariant culture. ExecuteSet sends VR(n) = value.
 */
using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
    public class VR : Command
    {

        /// <summary>
        /// NaN signals only a failed send. An unparsable reply returns false with value set to 0 by
        /// TryParse.
        /// </summary>
        public static bool ExecuteGet(CommandQueue commandQueue, int address, out double value, ICommunicationsContext context)
        {
            value = double.NaN;
            string str;
            if (!Execute(commandQueue, string.Format("?VR({0});", address), out str, context))
            {
                return false;
            }

            return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static bool ExecuteSet(CommandQueue commandQueue, int address, double value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("VR({0}) = {1}", address, ToStringForController(value)), context);
        }
    }
}
