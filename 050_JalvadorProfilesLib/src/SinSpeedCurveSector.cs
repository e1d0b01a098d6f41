/*
 * Sin-curve sector that only installs a SinSpeedCurveOutputGenerator, reports
 * ProfileClass.SinSpeedCurve and passes itself to the visitor's matching ApplyOn overload.
 */
using Jalvador.MathLib;

namespace Jalvador.ProfilesLib
{
    public class SinSpeedCurveSector : BaseSinCurveSector
    {
        internal SinSpeedCurveSector(bool generatePoints)
            : base()
        {
            SetOutputGenerator(new SinSpeedCurveOutputGenerator(this, generatePoints));
        }

        public override void ApplyOperator(ISectorOperator visitor)
        {
            visitor.ApplyOn(this);
        }

        public override ProfileClass ProfileClass
        {
            get { return ProfileClass.SinSpeedCurve; }
        }
    }
}
