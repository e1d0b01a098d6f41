/*
 * Sends the text EX through the base Execute overload that takes a channel, and always names
 * channel 0.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class EX : Command
    {
        #region " Controller Commands "
        public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Execute(commandQueue, Channel_t.channel0, "EX", context);
        }
        #endregion " Controller Commands "
    }
}
