namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// The object frames of the controller's robots: named coordinate systems the robots' points can be given in. Texts as <see cref="RobotDataCommand"/> gives them.
    /// </summary>
    public class OBJECT_FRAME : RobotDataCommand
    {
        private const string Name = "OBJECT_FRAME";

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
