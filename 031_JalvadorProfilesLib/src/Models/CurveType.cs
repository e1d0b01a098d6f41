/*
 * Curve kinds with implicit values 0 to 9 in declaration order.
 */
namespace Jalvador.ProfilesLib.Models
{
    public enum CurveType
    {
        SinCurve,
        SinSpeedCurve,
        SinConstCurve,
        OffsetSinCurve,
        OffsetSinSpeedCurve,
        OffsetSinSpeedConstCurve,
        PiecewiseCurve,
        AccelerationCurve,
        SpeedCurve,
        PositionCurve
    }
}
