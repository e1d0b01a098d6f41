/*
 * Implicit values run from None at 0 to Trapezoidal at 7.
 */
namespace Jalvador.ProfilesLib.Models
{
    public enum MovementType
    {
        None,
        CAM,  //1
        CAMBOX, //2
        AccelerationProfile, //3
        VelocityProfile, //4
        PositionProfile, //5
        SetupMove, //6
        Trapezoidal //7
    }
}
