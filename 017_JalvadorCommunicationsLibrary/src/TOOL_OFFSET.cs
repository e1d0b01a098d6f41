namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// The tool offsets of the controller's robots: a named position and orientation of the tool centre point on the flange. Texts as <see cref="RobotDataCommand"/> gives them.
    /// </summary>
    public class TOOL_OFFSET : RobotDataCommand
    {
        private const string Name = "TOOL_OFFSET";

        public static bool ExecuteGetAll(CommandQueue commandQueue, ref robo_data.named_orientation_t[] data, ICommunicationsContext context)
        {
            return ExecuteGetAll(commandQueue, Name, 6, ref data, null, context);
        }

        public static bool ExecuteSet(CommandQueue commandQueue, robo_data.named_orientation_t data, ICommunicationsContext context)
        {
            return ExecuteSet(commandQueue, Name, data, context);
        }

        public static bool ExecuteDeleteAll(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return ExecuteDeleteAll(commandQueue, Name, context);
        }

        public static bool ExecuteSetActive(CommandQueue commandQueue, int index, int axis, ICommunicationsContext context)
        {
            return ExecuteSetActive(commandQueue, Name, index, axis, context);
        }
    }
}
