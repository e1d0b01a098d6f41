/*
 * Exposes one shared DX4Parameters instance, created when the type is first used, which carries a
 * fixed Jog_Speed of 305.
 */
using Jalvador.DrivesLib.Models.Known;

namespace Jalvador.PlugIns.ComboDrive.Models.Known
{
    /// <summary>
    /// This is a singleton
    /// </summary>
    /// <seealso cref="Jalvador.DrivesLib.Models.Known.Parameters" />
    public class DX4Parameters : Parameters
    {
        public static DX4Parameters Instance => _instance;
        static DX4Parameters _instance = new DX4Parameters();

        public readonly int Jog_Speed           = 305;
    }
}
