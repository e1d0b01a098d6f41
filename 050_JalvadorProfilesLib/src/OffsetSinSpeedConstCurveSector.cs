/*
 * Extends the sine-curve sector with undoable IdleIn and IdleOut values and uses its own output
 * generator. The constructor adds four control points. CopyTo reuses the base copy and then copies
 * the two idle values.
 */
using System;

namespace Jalvador.ProfilesLib
{
  public class OffsetSinSpeedConstCurveSector : BaseSinCurveSector
  {
    /// <summary>
    /// Unlike LeadIn and LeadOut, these values are not clamped.
    /// </summary>
    private double _idleIn    = 30.0;
    private double _idleOut   = 30.0;


    internal OffsetSinSpeedConstCurveSector(bool generatePoints)
    {
      using (SuppressEvents(generatePoints))
      {
        OffsetSinSpeedConstCurveOutputGenerator generator    = new OffsetSinSpeedConstCurveOutputGenerator(this, generatePoints);
        SetOutputGenerator(generator);

        // The points are added in order: idle-in, lead-in, lead-out and idle-out.
        _controlPoints.Add(new SinCurveControlPoint_IdleIn<OffsetSinSpeedConstCurveSector>(this));
        _controlPoints.Add(new SinCurveControlPoint_LeadIn_OSSC(this));
        _controlPoints.Add(new SinCurveControlPoint_LeadOut_OSSC(this));
        _controlPoints.Add(new SinCurveControlPoint_IdleOut<OffsetSinSpeedConstCurveSector>(this));
      }
    }


    public override void      ApplyOperator(ISectorOperator visitor)
    {
      visitor.ApplyOn(this);
    }
    public override ProfileClass ProfileClass { get { return Jalvador.ProfilesLib.ProfileClass.OffsetSinSpeedConstCurve; } }

    public double IdleIn
    {
      get { return _idleIn; }
      set
      {
        if (_idleIn != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(GetType().GetProperty("IdleIn"), value, _idleIn));

          _idleIn = value;
          NotifyPropertyChanged("IdleIn");
        }
      }
    }

    public double IdleOut
    {
      get { return _idleOut; }
      set
      {
        if (_idleOut != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(GetType().GetProperty("IdleOut"), value, _idleOut));

          _idleOut = value;
          NotifyPropertyChanged("IdleOut");
        }
      }
    }

    /// <summary>
    /// The type check comes before base.CopyTo, so a sine sector of another kind is refused before
    /// any value is copied. The base call suppresses events on other again inside this outer scope.
    /// </summary>
    public override void CopyTo(Sector other)
    {
      using(other.SuppressEvents(true))
      {        
        if(!(other is OffsetSinSpeedConstCurveSector))
          throw new ArgumentException("other");

        base.CopyTo(other);

        OffsetSinSpeedConstCurveSector ossc = other as OffsetSinSpeedConstCurveSector;

        ossc.IdleIn               = IdleIn;
        ossc.IdleOut              = IdleOut;      
      }
    }
  }  // OffsetSinSpeedConstCurveSector
}
