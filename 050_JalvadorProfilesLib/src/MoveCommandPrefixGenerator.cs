/*
 * Computes a movement code prefix for one sector by double dispatch. GetMovePrefixFor builds a
 * throwaway generator whose constructor passes itself to the sector's ApplyOperator, so that the
 * sector can call the ApplyOn overload for its own type, and then returns the accumulated prefix.
 * The ApplyOn overloads shown leave the prefix as it was.
 */
using Jalvador.SharedLibrary;
namespace Jalvador.ProfilesLib
{
    /// <summary>
    /// This class generates the code prefix for the movement of a specific sector. For information about movements see commands like MV, MA.
    /// </summary>
    internal class MoveCommandPrefixGenerator : ISectorOperator
    {
        /// <summary>
        /// Accumulator read once by GetMovePrefixFor; it keeps its initial value unless an ApplyOn
        /// overload assigns it.
        /// </summary>
        private string _codePrefix = string.Empty;
        private MoveCommandPrefixGenerator(Sector sector)
        {
            sector.ApplyOperator(this);
        }

        public static string GetMovePrefixFor(Sector sector)
        {
            MoveCommandPrefixGenerator cg = new MoveCommandPrefixGenerator(sector);
            return cg._codePrefix;
        }

        #region ISectorOperator Members

        void ISectorOperator.ApplyOn(SinCurveSector sector)
        {
        }

        void ISectorOperator.ApplyOn(SinSpeedCurveSector sector)
        {
        }

        void ISectorOperator.ApplyOn(SinConstCurveSector sector)
        {
        }

        void ISectorOperator.ApplyOn(OffsetSinCurveSector sector)
        {
        }

        void ISectorOperator.ApplyOn(OffsetSinSpeedCurveSector sector)
        {
        }

        void ISectorOperator.ApplyOn(PiecewiseCurveSector sector)
        {
        }

        void ISectorOperator.ApplyOn(OffsetSinSpeedConstCurveSector sector)
        {
        }
        #endregion
    }
}
