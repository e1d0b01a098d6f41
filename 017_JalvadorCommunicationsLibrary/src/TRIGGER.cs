namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator TRIGGER command
    /// </summary>
    public class TRIGGER : Command
    {
        /// <summary>
        /// Execute TRIGGER command
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Execute(commandQueue, "TRIGGER", context);
        }

        /// <summary>
        /// Execute TRIGGER command with auto re-arm mode
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="mode"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool ExecuteAutoReArm(CommandQueue commandQueue, int mode, ICommunicationsContext context)
        {
            // The mode is sent as the single argument, e.g. 1 gives "TRIGGER(1)".
            return Execute(commandQueue, string.Format("TRIGGER({0})", mode), context);
        }

        /// <summary>
        /// Execute TRIGGER command and parse out Scope position
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="scopePos"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, out int scopePos, ICommunicationsContext context)
        {
            scopePos = 0;

            string sRes;
            // Fires the trigger and reads the scope position in the same request, so the reply is
            // just that position.
            if (!Execute(commandQueue, "TRIGGER : ?SCOPE_POS[0];", out sRes, context))
            {
                return false;
            }

            return int.TryParse(sRes, out scopePos);
        }

        /// <summary>
        /// Execute TRIGGER command and parse out Scope position
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="scopePos"></param>
        /// <param name="scopeCycleCount"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, out int scopePos, out int scopeCycleCount, ICommunicationsContext context)
        {
            // -1 marks values that were not obtained.
            scopePos = -1;
            scopeCycleCount = -1;

            string sRes;
            if (!Execute(commandQueue, "TRIGGER : ?SCOPE_POS[0] : ?SCOPE_CYCLE_COUNT[0]", out sRes, context))
            {
                return false;
            }

            // The reply holds scopePos followed by scopeCycleCount, separated by whitespace.
            string[] parts = sRes.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            return parts.Length >= 2 && int.TryParse(parts[0], out scopePos) && int.TryParse(parts[1], out scopeCycleCount);
        }
    }
}
