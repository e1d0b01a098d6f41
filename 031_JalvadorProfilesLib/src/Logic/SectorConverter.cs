/*
 * Converts plain sine sectors into their offset counterparts and passes every other curve type
 * through unchanged, returning the same instance. Each conversion builds a new curve on the stored
 * container, copies properties from the source with BaseSinCurve.CopyProperties, then overrides a
 * few values.
 */
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
  internal class SectorConverter : ICurveOperator<Curve>
  {
    ICurveContainer _container;

    public SectorConverter(ICurveContainer container)
    {
      _container = container;
    }

    public Curve ApplyOn(SinCurve sector)
    {

      OffsetSinCurve result = new OffsetSinCurve(_container);
      BaseSinCurve.CopyProperties(sector, result);

      // Lead-in and lead-out are reset to 0 after the copy, so the converted curve has none
      // whatever the source held.
      result.LeadIn = 0;
      result.LeadOut = 0;

      return result;

    }

    public Curve ApplyOn(SinSpeedCurve sector)
    {

      OffsetSinSpeedCurve result = new OffsetSinSpeedCurve(_container);
      BaseSinCurve.CopyProperties(sector, result);

      result.LeadIn = 0;
      result.LeadOut = 0;

      return result;

    }

    public Curve ApplyOn(SinConstCurve sector)
    {

      OffsetSinSpeedConstCurve result = new OffsetSinSpeedConstCurve(_container);
      BaseSinCurve.CopyProperties(sector, result);

      // Idle percentages are cleared, and the source's base distance becomes the excitation
      // distance while the base distance is zeroed; a BaseDistance of 50 gives ExcitationDistance
      // 50 and BaseDistance 0.
      result.IdleIn = 0;
      result.IdleOut = 0;
      result.ExcitationDistance = sector.BaseDistance;
      result.BaseDistance = 0;

      return result;

    }

    public Curve ApplyOn(OffsetSinCurve sector)
    {
      return sector;
    }

    public Curve ApplyOn(OffsetSinSpeedCurve sector)
    {
      return sector;
    }

    public Curve ApplyOn(PiecewiseCurve sector)
    {
      return sector;
    }


    public Curve ApplyOn(OffsetSinSpeedConstCurve sector)
    {

      return sector;
    }

    public Curve ApplyOn(AccelerationCurve sector)
    {
      return sector;


    }

    public Curve ApplyOn(SpeedCurve sector)
    {
      return sector;

    }

    public Curve ApplyOn(PositionCurve sector)
    {
      return sector;

    }


  }
}
