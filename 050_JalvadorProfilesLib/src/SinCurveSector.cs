/*
 * Sin-curve sector with base distance 0 and excitation distance 100, both set before its
 * SinCurveOutputGenerator is installed. It reports ProfileClass.SinCurve, adds no control points
 * of its own, and passes itself to the visitor's matching ApplyOn overload.
 */
using Jalvador.ProfilesLib.CodeGeneration;

namespace Jalvador.ProfilesLib
{
    public class SinCurveSector : BaseSinCurveSector
    {
        internal SinCurveSector(bool generatePoints)
            : base()
        {
            BaseDistance = 0;
            ExcitationDistance = 100;
            SetOutputGenerator(new SinCurveOutputGenerator(this, generatePoints));
        }

        #region Overrides

        public override void ApplyOperator(ISectorOperator visitor)
        {
            visitor.ApplyOn(this);
        }

        public override ProfileClass ProfileClass
        {
            get { return ProfileClass.SinCurve; }
        }

        #endregion
    }
}
