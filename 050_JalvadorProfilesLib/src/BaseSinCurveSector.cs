/*
 * Holds the undoable settings shared by the sine-curve sector kinds: distances, lead-in and
 * lead-out, axis and link values, and a list of control points that derived constructors fill. A
 * setter that changes a value first gives the undo manager an action holding the property, the new
 * value and the old one. It then stores the value and raises a change notification. Some setters
 * keep rules between properties: lead-in and lead-out stay within 100 together, the move and link
 * axes must differ, and a FlexLink output pins the movement type to None. CopyProperties copies
 * one sector into another in an order that keeps these rules from rejecting values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Jalvador.ProfilesLib
{
  public abstract class BaseSinCurveSector : Sector
  {
    #region data

    /// <summary>
    /// The defaults give a total distance of 150 and a lead-in plus lead-out of 60. The move axis
    /// starts at 1 and the link axis at 0, so the two axes start out different.
    /// </summary>
    private double                   _baseDistance      = 100.0;
    private double                   _excitationDistance = 50.0;
    private double                   _leadIn             = 30.0;
    private double                   _leadOut            = 30.0;
    private int                      _moveAxis           = 1;
    private double                   _linkDistance       = 500.0;
    private int                      _linkAxis;
    private LinkOptionsValues        _linkOptions;
    private double                   _linkStartPos;
    /// <summary>
    /// Derived constructors add the points here; outside code sees them only as an IEnumerable
    /// through ControlPoints.
    /// </summary>
    protected ObservableCollection<ProfileControlPoint>  _controlPoints = new ObservableCollection<ProfileControlPoint>();


    public IEnumerable<ProfileControlPoint> ControlPoints { get { return _controlPoints; } }

    #endregion data
    #region ctor

    protected BaseSinCurveSector()
    {
    }

    #endregion ctor
    #region properties

    /// <summary>
    /// BaseDistance and ExcitationDistance also raise a change for TotalDistance, which has no
    /// field of its own and is summed from both on each read.
    /// </summary>
    public double BaseDistance
    {
      get { return _baseDistance; }
      set
      {
        if (_baseDistance != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(GetType().GetProperty("BaseDistance"), value, _baseDistance));
          _baseDistance = value;
          NotifyPropertyChanged("BaseDistance");
          NotifyPropertyChanged("TotalDistance");
        }
      }
    }

    public double ExcitationDistance
    {
      get { return _excitationDistance; }
      set
      {
        if (_excitationDistance != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(GetType().GetProperty("ExcitationDistance"), value, _excitationDistance));
          _excitationDistance = value;
          NotifyPropertyChanged("ExcitationDistance");
          NotifyPropertyChanged("TotalDistance");
        }
      }
    }

    public double TotalDistance
    {
      get { return _baseDistance + _excitationDistance; }
    }

    /// <summary>
    /// The value is clamped to the range 0 through 100 minus LeadOut before the equality check, so
    /// the setter keeps LeadIn plus LeadOut at 100 or less. For example, with LeadOut 30, setting
    /// 90 stores 70. If the clamped value equals the current one, nothing is recorded.
    /// </summary>
    public double LeadIn
    {
      get { return _leadIn; }
      set
      {
        if (value < 0.0)
          value = 0.0;
        if (value > 100.0 - _leadOut)
          value = 100.0 - _leadOut;

        if (_leadIn != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(GetType().GetProperty("LeadIn"), value, _leadIn));
          _leadIn = value;
          NotifyPropertyChanged("LeadIn");
        }
      }
    }

    /// <summary>
    /// Mirrors LeadIn: the value is clamped to the range 0 through 100 minus LeadIn.
    /// </summary>
    public double LeadOut
    {
      get { return _leadOut; }
      set
      {
        if (value < 0.0)
          value = 0.0;
        if (value > 100.0 - _leadIn)
          value = 100.0 - _leadIn;

        if (_leadOut != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(GetType().GetProperty("LeadOut"), value, _leadOut));
          _leadOut = value;
          NotifyPropertyChanged("LeadOut");
        }
      }
    }

    /// <summary>
    /// The base value is set first. Choosing FlexLink then forces MoveType to None and TableLength
    /// to 100.
    /// </summary>
    public override OutputType OutputType
    {
      get { return base.OutputType; }
      set
      {
        base.OutputType = value;
        
        if (value == OutputType.FlexLink)
        {
          MoveType = MovementType.None;
          TableLength = 100;
        }
      }
    }

    /// <summary>
    /// While the output is FlexLink, any value other than None is dropped without notice.
    /// </summary>
    public override MovementType MoveType
    {
      get { return base.MoveType; }
      set  { if (OutputType != OutputType.FlexLink || value == MovementType.None)
                base.MoveType = value;
           }
    }

    /// <summary>
    /// A value equal to LinkAxis is refused, but a change is still raised so bound views reread the
    /// unchanged axis; LinkAxis keeps the same rule the other way.
    /// </summary>
    public int MoveAxis
    {
      get { return _moveAxis; }
      set
      {
        if (value != _moveAxis)
        {
          if (value != _linkAxis)
          {          
            _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<int>(GetType().GetProperty("MoveAxis"), value, _moveAxis));
            _moveAxis = value;
          }
          NotifyPropertyChanged("MoveAxis");
        }
      }
    }

    public double LinkDistance
    {
      get { return _linkDistance; }
      set
      {
        if (_linkDistance != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(GetType().GetProperty("LinkDistance"), value, _linkDistance));

          _linkDistance = value;
          NotifyPropertyChanged("LinkDistance");
        }
      }
    }

    public int LinkAxis
    {
      get { return _linkAxis; }
      set
      {
        if (_linkAxis != value)
        {
          if (value != MoveAxis)
          {
            _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<int>(GetType().GetProperty("LinkAxis"), value, _linkAxis));

            _linkAxis = value;
          }
          NotifyPropertyChanged("LinkAxis");
        }
      }
    }

    public LinkOptionsValues LinkOptions
    {
      get { return _linkOptions; }
      set
      {
        if (_linkOptions != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<LinkOptionsValues>(GetType().GetProperty("LinkOptions"), value, _linkOptions));

          _linkOptions = value;
          NotifyPropertyChanged("LinkOptions");
        }
      }
    }

    public double LinkStartPos
    {
      get { return _linkStartPos; }
      set
      {
        if (_linkStartPos != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(GetType().GetProperty("LinkStartPos"), value, _linkStartPos));

          _linkStartPos = value;
          NotifyPropertyChanged("LinkStartPos");
        }
      }
    }

    #endregion properties
    #region methods

    /// <summary>
    /// Assigns through the public setters, so every change goes to dest's undo manager and passes
    /// dest's clamping and axis rules; that is why the lead and axis values need the order below.
    /// </summary>
    public static void CopyProperties(BaseSinCurveSector source, BaseSinCurveSector dest, bool copyControlPoints)
    {
      dest.Name           = source.Name;
      dest.Index          = source.Index;
      dest.OutputType     = source.OutputType;
      dest.MoveType       = source.MoveType;
      dest.Offset         = source.Offset;
      dest.TableStart     = source.TableStart;
      dest.TableLength    = source.TableLength;
      dest.BaseDistance   = source.BaseDistance;
      dest.ExcitationDistance = source.ExcitationDistance;
      // LeadIn is applied again after LeadOut, as the first one may be clamped by dest's old
      // LeadOut.
      dest.LeadIn         = source.LeadIn;
      dest.LeadOut        = source.LeadOut;
      dest.LeadIn         = source.LeadIn;
      // MoveAxis before LinkAxis: if source's MoveAxis equals dest's current LinkAxis, LinkAxis
      // first moves to a value used by neither axis.
      if (dest.LinkAxis == source.MoveAxis)
        dest.LinkAxis     = Math.Max(source.MoveAxis, dest.MoveAxis) + 1;
      // Example: dest has move 1 and link 2, source has move 2 and link 1. dest's link is first
      // bumped to 3, so move 2 and then link 1 are both accepted.
      dest.MoveAxis       = source.MoveAxis;
      dest.LinkAxis       = source.LinkAxis;
      dest.LinkDistance   = source.LinkDistance;
      dest.LinkOptions    = source.LinkOptions;
      dest.LinkStartPos   = source.LinkStartPos;
      
      // The movement object is copied last, after MoveType has been assigned.
      source.Move.CopyTo(dest.Move);
    }

    /// <summary>
    /// The type check runs inside the using block, so the suppression scope on other is disposed
    /// even when the ArgumentException is thrown.
    /// </summary>
    public override void CopyTo(Sector other)
    {
      using (other.SuppressEvents(true))
      {
        if (!(other is BaseSinCurveSector))
          throw new ArgumentException("other");

        CopyProperties(this, other as BaseSinCurveSector, true);
      }
    }

    #endregion methods
  } // BaseSinCurveSector

} // Jalvador.ProfilesLib
