/*
 * Defines the movement settings a curve can carry, one subclass per MovementType: none, CAM and
 * CAMBOX. A setter that changes a value first records an undo action holding the new and old value
 * with the UndoManager, then stores it and raises PropertyChanged; equal values do nothing.
 * IEditableObject brackets a series of edits in one undo group. ApplyOperator lets an operator
 * handle each concrete subclass separately, and CopyTo copies settings, with the base call copying
 * MoveAxis last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// This is a non-generic base class for special movement classes used in a special <see cref="Curve"/> classes.
    /// Classified by the MoveType, subclasses offer additional properties to e.g. define movements in CAM or CAMBOX.
    /// </summary>
    public abstract class Movement : NotifyPropertyChangedBase, IEditableObject
    {
        /// <summary>
        /// Receives the undo actions of every setter and the edit groups; a null manager makes the
        /// first change throw NullReferenceException.
        /// </summary>
        protected UndoManager<Curve> _undoManager;
        private int _moveAxis;

        protected Movement(UndoManager<Curve> undoManager)
        {
            _undoManager = undoManager;
        }

        /// <summary>
        /// Copies only MoveAxis; overriding subclasses copy their own fields first and call this
        /// last. Movement_None has no override, so any Movement is accepted as target for it.
        /// </summary>
        public virtual void CopyTo(Movement other)
        {
            other.MoveAxis = MoveAxis;
        }

        /// <summary>
        /// Gets a specific constant identifying this movements type.
        /// </summary>
        public abstract MovementType MoveType { get; }

        /// <summary>
        /// Each subclass implements this as visitor.ApplyOn(this), so overload resolution picks the
        /// visitor's method for that concrete type.
        /// </summary>
        public abstract T ApplyOperator<T>(IMovementOperator<T> visitor);

        public virtual int MoveAxis
        {
            get { return _moveAxis; }
            set
            {
                if (_moveAxis != value)
                {
                    IUndoableAction<Curve> action = new ProfileEditAction_SetMovementProperty<int>(this.GetType().GetProperty("MoveAxis"), value, _moveAxis);
                    _undoManager.OnActionExecuted(action);
                    _moveAxis = value;
                    NotifyPropertyChanged("MoveAxis");
                }
            }
        }

        /// <summary>
        /// Opens an undo group that lasts until EndEdit or CancelEdit.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            _undoManager.BeginUndoGroup();
        }

        void IEditableObject.CancelEdit()
        {
            // CancelEdit closes the group with false, EndEdit with true.
            _undoManager.EndUndoGroup(false);
        }

        void IEditableObject.EndEdit()
        {
            _undoManager.EndUndoGroup(true);
        }
    }

    public class Movement_CAM : Movement
    {
        /// <summary>
        /// Defaults for a new CAM movement: link distance 500, link speed 1000.
        /// </summary>
        private double _linkDistance = 500;
        private double _linkSpeed = 1000;

        public Movement_CAM(UndoManager<Curve> undoManager)
            : base(undoManager)
        {
        }

        public override MovementType MoveType
        {
            get
            {
                return MovementType.CAM;
            }
        }

        public override T ApplyOperator<T>(IMovementOperator<T> visitor)
        {
            return visitor.ApplyOn(this);
        }

        public double LinkDistance
        {
            get { return _linkDistance; }
            set
            {
                if (_linkDistance != value)
                {
                    IUndoableAction<Curve> action = new ProfileEditAction_SetMovementProperty<double>(
                        this.GetType().GetProperty("LinkDistance"), value, _linkDistance);
                    _undoManager.OnActionExecuted(action);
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
                    IUndoableAction<Curve> action = new ProfileEditAction_SetMovementProperty<double>(
                        this.GetType().GetProperty("LinkSpeed"), value, _linkSpeed);
                    _undoManager.OnActionExecuted(action);
                    _linkSpeed = value;
                    NotifyPropertyChanged("LinkSpeed");
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException for null or any other subclass before anything is written; both
        /// link values are copied before MoveAxis.
        /// </summary>
        public override void CopyTo(Movement other)
        {
            var dest = other as Movement_CAM;
            if (!(other is Movement_CAM))
                throw new ArgumentException("other");
            dest.LinkDistance = LinkDistance;
            dest.LinkSpeed = LinkSpeed;
            base.CopyTo(other);
        }

    }

    public class Movement_None : Movement
    {
        public Movement_None(UndoManager<Curve> undoManager)
            : base(undoManager)
        {
        }

        public override MovementType MoveType
        {
            get
            {
                return MovementType.None;
            }
        }

        public override T ApplyOperator<T>(IMovementOperator<T> visitor)
        {
            return visitor.ApplyOn(this);
        }
    }

    public class Movement_CAMBOX : Movement
    {
        private int _linkAxis;
        private double _linkDistance = 500;
        private LinkOptionsValues _linkOptions;
        private double _camboxStartPos;

        /// <summary>
        /// Starts with MoveAxis 1 and LinkAxis 0 so the two differ, since each axis setter refuses
        /// the value the other axis holds; being set through the property, the MoveAxis change from
        /// 0 to 1 is recorded with the undo manager.
        /// </summary>
        public Movement_CAMBOX(UndoManager<Curve> undoManager)
            : base(undoManager)
        {
            MoveAxis = 1;
            LinkAxis = 0;
        }
        public override MovementType MoveType
        {
            get
            {
                return MovementType.CAMBOX;
            }
        }

        public override T ApplyOperator<T>(IMovementOperator<T> visitor)
        {
            return visitor.ApplyOn(this);
        }

        public double LinkDistance
        {
            get { return _linkDistance; }
            set
            {
                if (_linkDistance != value)
                {
                    IUndoableAction<Curve> action = new ProfileEditAction_SetMovementProperty<double>(
                        this.GetType().GetProperty("LinkDistance"), value, _linkDistance);
                    _undoManager.OnActionExecuted(action);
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
                    // A value equal to MoveAxis is refused, yet PropertyChanged is still raised,
                    // so listeners reread LinkAxis and find it unchanged.
                    if (value != MoveAxis)
                    {
                        IUndoableAction<Curve> action = new ProfileEditAction_SetMovementProperty<int>(
                            this.GetType().GetProperty("LinkAxis"), value, _linkAxis);
                        _undoManager.OnActionExecuted(action);
                        _linkAxis = value;
                    }
                    NotifyPropertyChanged("LinkAxis");
                }
            }
        }

        public override int MoveAxis
        {
            get
            {
                return base.MoveAxis;
            }
            set
            {
                if (value != base.MoveAxis)
                {
                    // Same rule as LinkAxis the other way round; base.CopyTo relies on it, since
                    // it writes MoveAxis through this override.
                    if (value != _linkAxis)
                    {
                        IUndoableAction<Curve> action = new ProfileEditAction_SetMovementProperty<int>(
                            this.GetType().GetProperty("MoveAxis"), value, base.MoveAxis);
                        _undoManager.OnActionExecuted(action);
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
                    IUndoableAction<Curve> action = new ProfileEditAction_SetMovementProperty<LinkOptionsValues>(
                        this.GetType().GetProperty("LinkOptions"), value, _linkOptions);
                    _undoManager.OnActionExecuted(action);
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
                    IUndoableAction<Curve> action = new ProfileEditAction_SetMovementProperty<double>(
                        this.GetType().GetProperty("CamboxStartPos"), value, _camboxStartPos);
                    _undoManager.OnActionExecuted(action);
                    _camboxStartPos = value;
                    NotifyPropertyChanged("CamboxStartPos");
                }
            }
        }

        public override void CopyTo(Movement other)
        {
            var dest = other as Movement_CAMBOX;
            if (!(other is Movement_CAMBOX))
                throw new ArgumentException("other");
            dest.LinkDistance = LinkDistance;
            // LinkAxis is copied before MoveAxis; when dest still holds this link axis as its move
            // axis, its MoveAxis first moves to a value used by neither axis.
            if (LinkAxis == dest.MoveAxis)
                dest.MoveAxis = Math.Max(LinkAxis, dest.LinkAxis) + 1;
            dest.LinkAxis = LinkAxis;
            dest.LinkOptions = LinkOptions;
            dest.CamboxStartPos = CamboxStartPos;
            // base.CopyTo sets MoveAxis last. E.g. copying Move 1 / Link 0 onto a dest with Move 0
            // / Link 1: dest MoveAxis first becomes max(0, 1) + 1 = 2, LinkAxis then takes 0, and
            // MoveAxis finally takes 1.
            base.CopyTo(other);
        }

    }
}
