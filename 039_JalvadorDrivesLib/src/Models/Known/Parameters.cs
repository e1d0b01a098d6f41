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

        private static Parameters _instance = new Parameters();
    }
}
