namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// The robot frames: named positions and orientations of the robots' bases. Texts as <see cref="RobotDataCommand"/> gives them.
    /// </summary>
    public class ROBOT_FRAME : RobotDataCommand
    {
        private const string Name = "ROBOT_FRAME";

        public static bool ExecuteGetAll(CommandQueue commandQueue, ref robo_data.named_orientation_t[] data, ICommunicationsContext context)
        {
            return ExecuteGetAll(commandQueue, Name, 6, ref data, null, context);
        }

        public static bool ExecuteSet(CommandQueue commandQueue, robo_data.named_orientation_t data, ICommunicationsContext context)
        {
            return ExecuteSet(commandQueue, Name, data, context);
        }

        public static bool ExecuteDelete(CommandQueue commandQueue, int index, ICommunicationsContext context)
        {
            return ExecuteDelete(commandQueue, Name, index, context);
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
