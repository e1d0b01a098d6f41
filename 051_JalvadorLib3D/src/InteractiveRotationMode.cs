namespace Jalvador.Lib3D
{
    /// <summary>
    /// Constrains interactive rotation.
    /// </summary>
    public enum InteractiveRotationMode
    {
        XY, // only horizontal xy rotations
        XYZ, // fully interactive xyz rotations
    }
}
