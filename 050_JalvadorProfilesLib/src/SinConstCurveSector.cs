/*
 * Sin-curve sector variant that installs a SinConstCurveOutputGenerator, gives itself a lead-in
 * and a lead-out control point, reports ProfileClass.SinConstCurve and passes itself to the
 * visitor's matching ApplyOn overload.
 */
using Jalvador.ProfilesLib.CodeGeneration;

namespace Jalvador.ProfilesLib
{
    public class SinConstCurveSector : BaseSinCurveSector
    {
        internal SinConstCurveSector(bool generatePoints)
            : base()
        {
            using (SuppressEvents(generatePoints))
            {
                // The generator is installed before the two control points are created, all inside
                // the same event suppression scope.
                SinConstCurveOutputGenerator outputGenerator = new SinConstCurveOutputGenerator(this, generatePoints);
                SetOutputGenerator(outputGenerator);
                _controlPoints.Add(new SinCurveControlPoint_LeadIn<SinConstCurveSector>(this));
                _controlPoints.Add(new SinCurveControlPoint_LeadOut<SinConstCurveSector>(this));
            }
        }

        #region Overrides

        public override void ApplyOperator(ISectorOperator visitor)
        {
            visitor.ApplyOn(this);
        }

        public override ProfileClass ProfileClass
        {
            get { return ProfileClass.SinConstCurve; }
        }

        #endregion
    }
}
