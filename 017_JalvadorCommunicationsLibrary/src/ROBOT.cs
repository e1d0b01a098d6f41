/*
 * Builds ROBOT commands for a robot number: a query for its process number, a plain ROBOT(n) call,
 * one with TRUE or FALSE, and ROBOT(-1).
 */
using Jalvador.CommunicationsLibrary.Properties;

namespace Jalvador.CommunicationsLibrary
{
    public class ROBOT : Command
    {
        public static bool ExecuteCheck(CommandQueue commandQueue, int robot, out int process, ICommunicationsContext context)
        {
            string response;
            string cmd = $"?ROBOT({robot});";
            if (!Command.Execute(commandQueue, cmd, out response, context))
            {
                // -2 is set only when the command itself fails; on a parse failure below, TryParse
                // leaves process at 0.
                process = -2;
                return false;
            }

            if (!int.TryParse(response, out process))
            {
                // A reply that isn't an integer is logged on the context's error list together
                // with the command text before returning false.
                context.Error.Add(new ErrorContext.MinoLinError(cmd, string.Format(Resources.StrFailedToParseProcessNumber_0_, response)));
                return false;
            }

            return true;
        }

        public static bool ExecuteLock(CommandQueue commandQueue, int robot, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, $"ROBOT({robot})", context);
        }

        public static bool ExecuteLockOrUnlock(CommandQueue commandQueue, int robot, bool lockState, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, $"ROBOT({robot},{(lockState ? "TRUE" : "FALSE")})", context);
        }

        public static bool ExecuteUnlockAll(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "ROBOT(-1)", context);
        }
    }
}
