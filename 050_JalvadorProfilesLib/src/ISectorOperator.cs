/*
 * Visitor over the seven concrete curve sector types, with one ApplyOn for each, so that behaviour
 * can be chosen per sector type without casts.
 */
namespace Jalvador.ProfilesLib
{
    public interface ISectorOperator
    {
        void ApplyOn(SinCurveSector sector);
        void ApplyOn(SinSpeedCurveSector sector);
        void ApplyOn(SinConstCurveSector sector);
        void ApplyOn(OffsetSinCurveSector sector);
        void ApplyOn(OffsetSinSpeedCurveSector sector);
        void ApplyOn(PiecewiseCurveSector sector);
        void ApplyOn(OffsetSinSpeedConstCurveSector sector);
    }
}
