/*
 * Singleton table of DX1 parameter numbers, read through Instance. IuOffset and IvOffset share
 * their numbers with DX5Parameters, while the rest differ, such as Total_Inertia at 106 rather
 * than 1101.
 */
namespace Jalvador.PlugIns.AgileDrive.Models.Known
{
    public class DX1Parameters : Jalvador.DrivesLib.Models.Known.Parameters
    {
        public static DX1Parameters Instance
        {
            get { return _instance; }
        }

        public readonly int Total_Inertia = 106;
        public readonly int Motor_Inertia_Measurement = 831;
        public readonly int Motor_Revolutions = 172;
        public readonly int Jog_Speed = 305;
        public readonly int Soft_Start_Acceleration = 306;
        public readonly int Soft_Start_Deceleration = 307;
        public readonly int Jog_Control = 920;
        public readonly int IuOffset = 1123;
        public readonly int IvOffset = 1124;

        /// <summary>
        /// Created once at type initialization, so Instance never returns null.
        /// </summary>
        private static DX1Parameters _instance = new DX1Parameters();
    }
}
