namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// Type of output for the profile file being defined.
    /// </summary>
    public enum OutputType
    {
        /// <summary>
        /// Implicit values start at zero, so reordering changes what stored values mean.
        /// </summary>
        Points,
        Formulae,
        FlexLink,
        CamLink,
        Position,
        Kinematics = Position
    }
}
