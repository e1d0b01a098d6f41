/*
 * Sends text as a CHANNEL_WRITE to channel 9, first replacing double quotes with apostrophes and
 * line breaks with spaces so the text stays one quoted argument.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
    public class CHANNEL9 : Command
    {
        public static bool SendNotification(CommandQueue commandQueue, string notificationMsg, ICommunicationsContext context)
        {
            if (string.IsNullOrEmpty(notificationMsg))
                return false;

            string safeMsg = notificationMsg.Replace('"', '\'').Replace('\r', ' ').Replace('\n', ' ');

            return Command.Execute(commandQueue, $"CHANNEL_WRITE(9,\"{safeMsg}\")", context);
        }
    }
}
