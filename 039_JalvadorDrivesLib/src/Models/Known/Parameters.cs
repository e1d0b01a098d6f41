namespace Jalvador.DrivesLib.Models.Known
{
    /// <summary>
    /// Base of the known-parameter singletons (DX1Parameters, DX4Parameters, DX5Parameters of the drive plug-ins):
    /// parameter numbers are readonly instance fields, read through Instance.
    /// The numbers the tuning classes read from Instance are not yet known here.
    /// </summary>
    public class Parameters
    {
        public static Parameters Instance
        {
            get { return _instance; }
        }

        // The jog's soft start ramps (the DX3/DX4 jog reads them here): DX1Parameters' numbers, the family whose
        // jog speed (305) DX4Parameters shares; this build's own values for the other drives.
        public readonly int Soft_Start_Acceleration = 306;
        public readonly int Soft_Start_Deceleration = 307;

        private static Parameters _instance = new Parameters();
    }
}
