/*
 * Gives each movement kind of a sector undoable properties, with every accepted change reported to
 * the sector's undo manager as a movement-property action. Visitors reach the concrete kind
 * through ApplyOperator, and MoveType names the kind. IEditableObject brackets a batch of edits in
 * an undo group. CopyTo copies the subclass fields first and then calls the base to copy the move
 * axis. Movement_CAMBOX also keeps its move and link axes different and orders its copy so that
 * this rule doesn't refuse values.
 */
using System;
using System.ComponentModel;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib
{
  public abstract class Movement : NotifyPropertyChangedBase, IEditableObject
  {
    /// <summary>
    /// Shared with the derived classes, whose setters report their changes to it.
    /// </summary>
    protected UndoManager<Sector> _undoManager;
    private int                   _moveAxis;


    protected Movement(UndoManager<Sector> undoManager)
    {
      _undoManager = undoManager;
    }

    public virtual void CopyTo(Movement other)
    {
      other.MoveAxis = MoveAxis;
    }

    public abstract void ApplyOperator(IMovementOperator visitor);
    public abstract MovementType MoveType { get; }

    /// <summary>
    /// Virtual so that Movement_CAMBOX can add its axis rule. An accepted change is recorded with
    /// both the new and old values before the field is overwritten.
    /// </summary>
    public virtual int MoveAxis
    {
      get { return _moveAxis; }
      set
      {
        if (_moveAxis != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetMovementProperty<int>(GetType().GetProperty("MoveAxis"), value, _moveAxis));
          _moveAxis = value;
          NotifyPropertyChanged("MoveAxis");
        }
      }
    }

    /// <summary>
    /// Begin, cancel and end map onto one undo group, which is closed with false on cancel and true
    /// on commit.
    /// </summary>
    void IEditableObject.BeginEdit()
    {
      _undoManager.BeginUndoGroup();
    }

    void IEditableObject.CancelEdit()
    {
      _undoManager.EndUndoGroup(false);
    }

    void IEditableObject.EndEdit()
    {
      _undoManager.EndUndoGroup(true);
    }
  }

  /// <summary>
  /// Carries only the inherited move axis, and its kind reports None.
  /// </summary>
  public class Movement_None : Movement  
  {
    public Movement_None(UndoManager<Sector> undoManager)
      : base(undoManager)
    {
    }
    public override void ApplyOperator(IMovementOperator visitor)  { visitor.ApplyOn(this);  }
    public override MovementType MoveType { get  { return MovementType.None;  } }

  }

  public class Movement_CAM : Movement
  {
    private double _linkDistance = 500.0;
    private double _linkSpeed = 1000.0;


    public Movement_CAM(UndoManager<Sector> undoManager)
      : base(undoManager)
    {
    }

    /// <summary>
    /// Throws ArgumentException unless other is also a Movement_CAM; the base call then copies the
    /// move axis.
    /// </summary>
    public override void CopyTo(Movement other)
    {
      Movement_CAM otherCam = other as Movement_CAM;
      if (otherCam == null) throw new ArgumentException("other");

      otherCam.LinkDistance = LinkDistance;
      otherCam.LinkSpeed    = LinkSpeed;

      base.CopyTo(other);
    }
    public override void ApplyOperator(IMovementOperator visitor)  {  visitor.ApplyOn(this); }
    public override MovementType MoveType { get { return MovementType.CAM; } }

    public double LinkDistance
    {
      get { return _linkDistance; }
      set
      {
        if (_linkDistance != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetMovementProperty<double>(GetType().GetProperty("LinkDistance"), value, _linkDistance));

          _linkDistance = value;
          NotifyPropertyChanged("LinkDistance");
        }
      }
    }

    public double LinkSpeed
    {
      get { return _linkSpeed; }
      set
      {
        if (_linkSpeed != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetMovementProperty<double>(GetType().GetProperty("LinkSpeed"), value, _linkSpeed));

          _linkSpeed = value;
          NotifyPropertyChanged("LinkSpeed");
        }
      }
    }
  }


  public class Movement_CAMBOX : Movement
  {
    private int _linkAxis;
    private LinkOptionsValues _linkOptions;
    private double _camboxStartPos;
    private double _linkDistance = 500.0;

    /// <summary>
    /// MoveAxis goes from 0 to 1 through the setter, so it is reported to the undo manager.
    /// LinkAxis is already 0, so its assignment changes nothing.
    /// </summary>
    public Movement_CAMBOX(UndoManager<Sector> undoManager)
      : base(undoManager)
    {
      MoveAxis = 1;
      LinkAxis = 0;
    }

    /// <summary>
    /// Throws ArgumentException for any other kind. Example: this has link 1 and move 0, other has
    /// move 1 and link 0. other's move becomes max(1, 0) + 1 = 2, then link 1 and, in the base
    /// call, move 0 are both accepted.
    /// </summary>
    public override void CopyTo(Movement other)
    {
      Movement_CAMBOX otherCambox = other as Movement_CAMBOX;
      if (otherCambox == null) throw new ArgumentException("other");

      // LinkAxis is copied before MoveAxis (via base.CopyTo); when the target still holds this
      // link axis as its move axis, its MoveAxis first moves to a value used by neither axis.
      otherCambox.LinkDistance  = LinkDistance;
      if (LinkAxis == otherCambox.MoveAxis)
        otherCambox.MoveAxis    = Math.Max(LinkAxis, otherCambox.LinkAxis) + 1;
      otherCambox.LinkAxis      = LinkAxis;
      otherCambox.LinkOptions   = LinkOptions;
      otherCambox.CamboxStartPos = CamboxStartPos;

      base.CopyTo(other);
    }
    public override void ApplyOperator(IMovementOperator visitor)  {  visitor.ApplyOn(this); }

    public override MovementType MoveType { get { return MovementType.CAMBOX; } }

    public double LinkDistance
    {
      get { return _linkDistance; }
      set
      {
        if (_linkDistance != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetMovementProperty<double>(GetType().GetProperty("LinkDistance"), value, _linkDistance));

          _linkDistance = value;
          NotifyPropertyChanged("LinkDistance");
        }
      }
    }
   
    /// <summary>
    /// Refuses a value equal to MoveAxis but still raises a change, so views reread the old axis.
    /// </summary>
    public int LinkAxis
    {
      get { return _linkAxis; }
      set
      {
        if (_linkAxis != value)
        {
          if (value != MoveAxis)
          {
            _undoManager.OnActionExecuted(new ProfileEditAction_SetMovementProperty<int>(GetType().GetProperty("LinkAxis"), value, _linkAxis));

            _linkAxis = value;
          }
  
          NotifyPropertyChanged("LinkAxis");
        }
      }
    }

    /// <summary>
    /// Reads and writes through the base property. A value equal to the link axis is refused, but a
    /// change notification is still raised.
    /// </summary>
    public override int MoveAxis
    {
      get { return base.MoveAxis; }
      set
      {
        if (value != base.MoveAxis)
        {
          if (value != _linkAxis)
          {            
            _undoManager.OnActionExecuted(new ProfileEditAction_SetMovementProperty<int>(GetType().GetProperty("MoveAxis"), value, base.MoveAxis));
            base.MoveAxis = value;
          }
          NotifyPropertyChanged("MoveAxis");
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
          _undoManager.OnActionExecuted(new ProfileEditAction_SetMovementProperty<LinkOptionsValues>(GetType().GetProperty("LinkOptions"), value, _linkOptions));

          _linkOptions = value;
          NotifyPropertyChanged("LinkOptions");
        }
      }
    }

    public double CamboxStartPos
    {
      get { return _camboxStartPos; }
      set
      {
        if (_camboxStartPos != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetMovementProperty<double>(GetType().GetProperty("CamboxStartPos"), value, _camboxStartPos));

          _camboxStartPos = value;
          NotifyPropertyChanged("CamboxStartPos");
        }
      }
    }


  }
}
