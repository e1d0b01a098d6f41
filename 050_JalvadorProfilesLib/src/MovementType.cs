/*
 * Movement kinds with fixed numeric values 0, 1 and 2.
 */
namespace Jalvador.ProfilesLib
{
    #region [MovementType enumeration]

    public enum MovementType
    {
        None = 0,
        CAM = 1,
        CAMBOX = 2,
    }

    #endregion
}
