/*
 * Builds a sine-curve sector with its own output generator and with lead-in and lead-out control
 * points. It keeps the inherited distances of 100 and 50, so the total distance starts at 150.
 */
namespace Jalvador.ProfilesLib
{
  public class OffsetSinSpeedCurveSector : BaseSinCurveSector
  {
    internal OffsetSinSpeedCurveSector(bool generatePoints)
    {
      using (SuppressEvents(generatePoints))
      {
        OffsetSinSpeedCurveOutputGenerator  generator = new OffsetSinSpeedCurveOutputGenerator(this, generatePoints);
        SetOutputGenerator(generator);

        _controlPoints.Add(new SinCurveControlPoint_LeadIn<OffsetSinSpeedCurveSector>(this));
        _controlPoints.Add(new SinCurveControlPoint_LeadOut<OffsetSinSpeedCurveSector>(this));
      }
    }

    public override void      ApplyOperator(ISectorOperator visitor)
    {
      visitor.ApplyOn(this);
    }
    public override ProfileClass ProfileClass { get { return Jalvador.ProfilesLib.ProfileClass.OffsetSinSpeedCurve; } }

  }  // OffsetSinSpeedCurveSector
}
