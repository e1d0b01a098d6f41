/*
 * Names the seven curve kinds, matching the seven sector types in ISectorOperator.
 */
namespace Jalvador.ProfilesLib
{
    #region [ProfileClass enumeration]

    public enum ProfileClass
    {
        SinCurve,
        SinSpeedCurve,
        SinConstCurve,
        OffsetSinCurve,
        OffsetSinSpeedCurve,
        OffsetSinSpeedConstCurve,
        PiecewiseCurve
    }

    #endregion
}
