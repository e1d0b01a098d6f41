namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// The collision objects: named boxes (position, orientation, half-sizes) the robots must not
    /// enter. Each robot has a mask of the objects active for it; COLLISION_OBJECT(i) AXIS(a)
    /// activates object i for the robot that owns axis a, COLLISION_OBJECT(-1,i) AXIS(a)
    /// deactivates it (this build's own text). Other texts as <see cref="RobotDataCommand"/> gives them.
    /// </summary>
    public class COLLISION_OBJECT : RobotDataCommand
    {
        private const string Name = "COLLISION_OBJECT";

        public static bool ExecuteGetAll(CommandQueue commandQueue, ref robo_data.named_orientation_and_size_t[] data, ICommunicationsContext context)
        {
            return ExecuteGetAll<robo_data.named_orientation_and_size_t>(commandQueue, Name, 9, ref data, (entry, n) =>
            {
                entry.X = n[0];
                entry.Y = n[1];
                entry.Z = n[2];
                entry.U = n[3];
                entry.V = n[4];
                entry.W = n[5];
                entry.DX = n[6];
                entry.DY = n[7];
                entry.DZ = n[8];
            }, context);
        }

        public static bool ExecuteSet(CommandQueue commandQueue, robo_data.named_orientation_and_size_t data, ICommunicationsContext context)
        {
            return ExecuteSet(commandQueue, Name, data, context, data.DX, data.DY, data.DZ);
        }

        public static bool ExecuteDelete(CommandQueue commandQueue, int index, ICommunicationsContext context)
        {
            return ExecuteDelete(commandQueue, Name, index, context);
        }

        public static bool ExecuteDeleteAll(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return ExecuteDeleteAll(commandQueue, Name, context);
        }

        public static bool ExecuteDeactive(CommandQueue commandQueue, int index, int axis, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}(-1,{1}) AXIS({2})", Name, index, axis), context);
        }
    }
}
