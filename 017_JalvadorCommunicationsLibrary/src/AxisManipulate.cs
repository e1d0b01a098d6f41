
namespace Jalvador.CommunicationsLibrary
{
    public class AxisManipulate : Command
    {

        /// <summary>
        /// Query a command specific to an axis, with a fixed
        /// number of decimal places.
        /// Example:
        /// ?BASE AXIS(1)[1]
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="axis"></param>
        /// <param name="numFractionDigits"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool ExecuteGet(CommandQueue commandQueue, string parameter, int axis, int numFractionDigits, out string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("?{0} AXIS({1})[{2}];", parameter, axis, numFractionDigits), out value, context);
        }

        /// <summary>
        /// Query a command specific to an axis.
        /// Example:
        /// ?BASE AXIS(1)
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="axis"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool ExecuteGet(CommandQueue commandQueue, string parameter, int axis, out string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("?{0} AXIS({1});", parameter, axis), out value, context);
        }
        /// <summary>
        /// Sets a command specific to an axis.
        /// Example:
        /// BASE AXIS(1)=2
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="axis"></param>
        /// <param name="value"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool ExecuteSet(CommandQueue commandQueue, string parameter, int axis, string value, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} AXIS({1}) = {2}", parameter, axis, value), context);
        }
        /// <summary>
        /// Apply a command specific to an axis
        /// Example:
        /// MOVE AXIS(0)
        /// </summary>
        /// <param name="command"></param>
        /// <param name="axis"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, string command, int axis, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} AXIS({1})", command, axis), context);
        }

    }
}
