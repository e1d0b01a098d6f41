/*
 * Builds a sine-curve sector that starts with a base distance of 0 and an excitation distance of
 * 100. The sector attaches its own output generator and gets lead-in and lead-out control points.
 * Visitors reach it through ApplyOperator.
 */
namespace Jalvador.ProfilesLib
{
  public class OffsetSinCurveSector : BaseSinCurveSector
  {
    internal OffsetSinCurveSector(bool generatePoints)
    {
      using (SuppressEvents(generatePoints))
      {
        // These assignments replace the inherited defaults of 100 and 50, so the total distance
        // starts at 100 instead of 150.
        BaseDistance        = 0.0;
        ExcitationDistance  = 100.0;

        OffsetSinCurveOutputGenerator  generator = new OffsetSinCurveOutputGenerator(this, generatePoints);
        SetOutputGenerator(generator);

        _controlPoints.Add(new SinCurveControlPoint_LeadIn<OffsetSinCurveSector>(this));
        _controlPoints.Add(new SinCurveControlPoint_LeadOut<OffsetSinCurveSector>(this));
      }
    }


    public override void      ApplyOperator(ISectorOperator visitor)
    {
      visitor.ApplyOn(this);
    }
    public override ProfileClass ProfileClass { get { return Jalvador.ProfilesLib.ProfileClass.OffsetSinCurve; } }

  }  // OffsetSinCurveSector
}
