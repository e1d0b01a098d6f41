using Jalvador.DrivesLib.Models.Known;

namespace Jalvador.PlugIns.ComboDrive.Models.Known
{
    /// <summary>
    /// This is a singleton
    /// </summary>
    /// <seealso cref="Jalvador.DrivesLib.Models.Known.Parameters" />
    public class DX4Parameters : Parameters
    {
        /// <summary>
        /// Shared instance; it is created once, when the type is first used.
        /// </summary>
        public static DX4Parameters Instance => _instance;
        static DX4Parameters _instance = new DX4Parameters();

        /// <summary>
        /// Parameter number used for jog speed.
        /// </summary>
        public readonly int Jog_Speed           = 305;

        // Numbers the encoder, load inertia and motor-data code names that nothing in the tree gives: values
        // of this build's own (9001 and up), to be replaced by the drive's own numbers where those are known.
        public readonly int Gear_Ratio_Nominator = 9001;
        public readonly int Gear_Ratio_Denominator = 9002;
        public readonly int Gear_Encoder_Type = 9003;
        public readonly int Application_Function_Selections_2 = 9004;
        /// <summary>
        /// Sub-index of the absolute encoder usage in Application_Function_Selections_2 (this build's own).
        /// </summary>
        public readonly int Gear_Absolute_Encoder_Usage = 1;
        public readonly int Inertia_Detection_Rotations = 9005;
        public readonly ushort Motor_Power = 9006;
        public readonly ushort Motor_Rated_Torque = 9007;
        public readonly ushort Motor_Rated_Current = 9008;
        public readonly ushort Motor_Rated_Speed = 9009;
        public readonly ushort Motor_Moment_of_Inertia = 9010;
    }
}
