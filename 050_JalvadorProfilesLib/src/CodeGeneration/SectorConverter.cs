/*
 * Maps sector kinds onto their offset counterparts. A visitor is applied once in the constructor,
 * and the ApplyOn that runs stores the sector to return. SinCurveSector, SinSpeedCurveSector and
 * SinConstCurveSector get new offset-type objects with copied properties and the extra parameters
 * set to zero. Offset and piecewise sectors come back as the same instance.
 */
using System;

namespace Jalvador.ProfilesLib.CodeGeneration {
    class SectorConverter : ISectorOperator {
        private Sector result;

        public static Sector Convert(Sector source) {
            SectorConverter convert = new SectorConverter(source);
            return convert.result;
        }

        /// <summary>
        /// Convert reads result as soon as this constructor returns, so the ApplyOn call made here
        /// is what sets it.
        /// </summary>
        private SectorConverter(Sector source) {
            source.ApplyOperator(this);
        }

        void ISectorOperator.ApplyOn(SinCurveSector sector) {
            OffsetSinCurveSector newSector = new OffsetSinCurveSector(false);
            BaseSinCurveSector.CopyProperties(sector, newSector, false);
            newSector.LeadIn = 0;
            newSector.LeadOut = 0;
            result = newSector;
        }

        void ISectorOperator.ApplyOn(SinSpeedCurveSector sector) {
            OffsetSinSpeedCurveSector newSector = new OffsetSinSpeedCurveSector(false);
            BaseSinCurveSector.CopyProperties(sector, newSector, false);
            newSector.LeadIn = 0;
            newSector.LeadOut = 0;
            result = newSector;
        }

        /// <summary>
        /// The source's BaseDistance becomes the new ExcitationDistance, BaseDistance is set to
        /// zero, and the idle parts are cleared.
        /// </summary>
        void ISectorOperator.ApplyOn(SinConstCurveSector sector) {
            OffsetSinSpeedConstCurveSector newSector = new OffsetSinSpeedConstCurveSector(false);
            BaseSinCurveSector.CopyProperties(sector, newSector, false);
            newSector.IdleIn = 0;
            newSector.IdleOut = 0;
            newSector.ExcitationDistance = sector.BaseDistance;
            newSector.BaseDistance = 0;
            result = newSector;
        }

        void ISectorOperator.ApplyOn(OffsetSinCurveSector sector) {
            result = sector;
        }

        void ISectorOperator.ApplyOn(OffsetSinSpeedCurveSector sector) {
            result = sector;
        }

        void ISectorOperator.ApplyOn(PiecewiseCurveSector sector) {
            result = sector;
        }

        void ISectorOperator.ApplyOn(OffsetSinSpeedConstCurveSector sector) {
            result = sector;
        }
    }
}
