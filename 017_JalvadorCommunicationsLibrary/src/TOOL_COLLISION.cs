namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// The collision boxes of the tools: for tool i, TOOL_COLLISION(i,"name",cx,cy,cz,dx,dy,dz)
    /// gives the box's centre and half-sizes; in the data they stand in X, Y, Z (centre) and
    /// U, V, W (half-sizes). Texts as <see cref="RobotDataCommand"/> gives them.
    /// </summary>
    public class TOOL_COLLISION : RobotDataCommand
    {
        private const string Name = "TOOL_COLLISION";

        public static bool ExecuteGetAll(CommandQueue commandQueue, ref robo_data.named_orientation_t[] data, ICommunicationsContext context)
        {
            return ExecuteGetAll(commandQueue, Name, 6, ref data, null, context);
        }

        public static bool ExecuteSet(CommandQueue commandQueue, robo_data.named_orientation_t data, ICommunicationsContext context)
        {
            return ExecuteSet(commandQueue, Name, data, context);
        }
    }
}
