namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Global targets (GTA) of the controller's robots.
    /// </summary>
    public class GTA : Command
    {
        /// <summary>
        /// A global target: a named point with orientation, whether it is active and whether it
        /// holds joint positions rather than a Cartesian point.
        /// </summary>
        public class gta_t : robo_data.named_orientation_t
        {
            public bool active;
            public bool joint;
        }
    }
}
