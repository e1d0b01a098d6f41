/*
 * Base for control points owned by a piecewise curve. Edits to position, speed, acceleration,
 * point type and segment type are recorded on the owner's undo manager. Each record holds the
 * point's list index, the property looked up by name, and the new and old values. Point type pairs
 * neighbours into LineStart/LineEnd spans. Changing a type also repairs the adjacent point, and
 * changing the segment type to or from Linear changes the type. Neighbour lookups go through the
 * owner's ControlPoints list using IndexOf, so a point's index, first/last status and neighbours
 * all depend on the list's current order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Models
{
   

    public abstract class BasePiecewiseProfileControlPoint : ProfileControlPoint
    {
        
        /// <summary>
        /// The owner may be null. The owner-dependent members assume it is set.
        /// </summary>
        protected BasePiecewiseCurve _owner;
        protected PiecewiseCurve.SegmentType _customSegmentType;
        protected ProfilePointType _pointType;

        public BasePiecewiseCurve Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// With a null owner, no coordinate transform is passed to the base.
        /// </summary>
        public BasePiecewiseProfileControlPoint(BasePiecewiseCurve owner, double rawX, double position, double speed, double acceleration, ProfilePointType type, string displayName, bool showNameInGraph)
            :
            base(rawX, owner != null ? owner.Interpolator as Jalvador.ProfilesLib.Logic.ICoordTransform : null, position, speed, acceleration, displayName, showNameInGraph)
        {
            
            _owner = owner;
            _pointType = type;
        }

        public override double Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // The undo action is recorded before the value changes, with the new value first
                // and the old value second. Setting an equal value records nothing.
                if (Position != value)
                {
                    _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("Position"), value, base.Position));
                    base.Position = value;
                }
            }
        }

        public override double Speed
        {
            get
            {
                return base.Speed;
            }
            set
            {
                if (Speed != value)
                {
                    _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("Speed"), value, base.Speed));
                    base.Speed = value;
                }
            }
        }

        public override double Acceleration
        {
            get
            {
                return base.Acceleration;
            }
            set
            {
                // The comparison uses the base value, not the possibly overridden getter.
                if (base.Acceleration != value)
                {
                    _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("Acceleration"), value, base.Acceleration));
                    base.Acceleration = value;
                }
            }
        }

        /// <summary>
        /// A point without an owner, or with an empty owner list, counts as first (and likewise as
        /// last).
        /// </summary>
        public bool IsFirst
        {
            get
            {
                if (_owner == null || _owner.ControlPoints.Any() == false)
                    return true;
                return _owner.ControlPoints.First() == this;
            }
        }

        public bool IsLast
        {
            get
            {
                if (_owner == null || _owner.ControlPoints.Any() == false)
                    return true;
                return _owner.ControlPoints.Last() == this;
            }
        }

        /// <summary>
        /// Null for the first point. Otherwise it is the entry one index lower in the owner's list.
        /// </summary>
        public BasePiecewiseProfileControlPoint Previous
        {
            get
            {
                if (IsFirst || Owner == null)
                    return null;
                return Owner.ControlPoints[Owner.ControlPoints.IndexOf(this) - 1];
            
            }
        }

        public BasePiecewiseProfileControlPoint Next
        {
            get
            {
                if (IsLast || Owner == null)
                    return null;
                return Owner.ControlPoints[Owner.ControlPoints.IndexOf(this) + 1];
            }
        
        }

        /// <summary>
        /// A Point qualifies if its next point is neither last nor already a LineStart. A LineStart
        /// qualifies if its next point is a non-last LineEnd. The first and last points never
        /// qualify. Example with four Points p0–p3: p1 qualifies because p2 is not last, but p2
        /// fails because p3 is last.
        /// </summary>
        public virtual bool CanBeLineStart { 
            get
            {
                BasePiecewiseProfileControlPoint next = null;
                var index = _owner.ControlPoints.IndexOf(this);
                if (index < 0) return false;
                if (this.IsFirst) return false;
            
                if(this != _owner.ControlPoints.Last())
                    next = _owner.ControlPoints[index+1];
                else
                    return false; 

                 return 
                     this.Type == ProfilePointType.Point && !next.IsLast && next.Type != ProfilePointType.LineStart ||
                     this.Type == ProfilePointType.LineStart && next.Type == ProfilePointType.LineEnd && !next.IsLast;
            }
        }

        /// <summary>
        /// Mirror of CanBeLineStart, checking the previous point and excluding the first and last
        /// points.
        /// </summary>
        public virtual bool CanBeLineEnd {
            get
            {
                BasePiecewiseProfileControlPoint previous = null;
                var index = _owner.ControlPoints.IndexOf(this);
                if (index < 0) return false;
                if (this.IsLast) return false;

                if (this != _owner.ControlPoints.First())
                    previous = _owner.ControlPoints[index - 1];
                else
                    return false;

                return
                    this.Type == ProfilePointType.Point && !previous.IsFirst && previous.Type != ProfilePointType.LineEnd ||
                    this.Type == ProfilePointType.LineEnd && previous.Type == ProfilePointType.LineStart && !previous.IsFirst;
            }
        }
       
        /// <summary>
        /// Events are suppressed while the value and its derived point type change. FixPointType
        /// may set Type, which records its own undo action first, so the segment-type action is
        /// recorded last.
        /// </summary>
        public PiecewiseCurve.SegmentType CustomSegmentType
        {
            get
            {
                return _customSegmentType;
            }
            set
            {
                if (_customSegmentType != value)
                {
                    var before = _customSegmentType;

                    using(_owner.SuppressEvents(true))
                    { 
                        _customSegmentType = value;
                        FixPointType(before, value);
                        
                        NotifyPropertyChanged("CustomSegmentType");
                    }
                    _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<PiecewiseCurve.SegmentType>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("CustomSegmentType"), value, before));
                }
            }
        }

        /// <summary>
        /// Linear is left out for the first and last points, so a line span can only sit in the
        /// interior.
        /// </summary>
        public IEnumerable<PiecewiseCurve.SegmentType> SupportedSegmentTypes
        {
            get
            {
                if (!IsFirst && !IsLast)
                {
                    return new[] { 
                        PiecewiseCurve.SegmentType.Deg5, PiecewiseCurve.SegmentType.Deg7, PiecewiseCurve.SegmentType.Deg9,
                        PiecewiseCurve.SegmentType.Linear, 
                        PiecewiseCurve.SegmentType.Sine, PiecewiseCurve.SegmentType.ModifiedSine
                        };
                }
                else
                {
                    return new[] { 
                        PiecewiseCurve.SegmentType.Deg5, PiecewiseCurve.SegmentType.Deg7, PiecewiseCurve.SegmentType.Deg9,
                        PiecewiseCurve.SegmentType.Sine, PiecewiseCurve.SegmentType.ModifiedSine
                        };
                }
            }
        }

        /// <summary>
        /// Sets the value and repairs the neighbours under suppressed events. The undo action for
        /// this point is recorded after any actions recorded for neighbours in FixNeighbours.
        /// </summary>
        public ProfilePointType Type
        {
            get
            {
                return _pointType;
            }
            set
            {
                if (_pointType != value)
                {
                    var before = _pointType;
                    
                    using (_owner.SuppressEvents(true))
                    {
                        _pointType = value;
                        FixNeighbours(before, value);
                        NotifyPropertyChanged("Type");
                    }
                    _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("Type"), value, before));
                }
            }
        }

        /// <summary>
        /// Switching to Linear makes this point a LineStart. Leaving Linear resets it to Point.
        /// Changes between non-linear types leave Type alone.
        /// </summary>
        private void FixPointType(PiecewiseCurve.SegmentType previousType, PiecewiseCurve.SegmentType newType)
        {
            if (newType != PiecewiseCurve.SegmentType.Linear && previousType == PiecewiseCurve.SegmentType.Linear)
                Type = ProfilePointType.Point;
            else if (newType == PiecewiseCurve.SegmentType.Linear)
                Type = ProfilePointType.LineStart;
        }

        /// <summary>
        /// Neighbours are changed through their field, not the Type setter, so the repair stops
        /// after one step. Each change still gets its own undo action and notification. Example:
        /// making index 2 a LineStart while index 3 is a Point turns index 3 into a LineEnd.
        /// Reverting a LineStart or LineEnd to Point turns the paired neighbour back into a Point.
        /// </summary>
        private void FixNeighbours(ProfilePointType previousType, ProfilePointType newType)
        {
            if (newType == ProfilePointType.Point)
            {
                if (previousType == ProfilePointType.LineEnd)
                {
                    if (this != _owner.ControlPoints.First())
                    {
                        _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this) - 1, GetType().GetProperty("Type"), ProfilePointType.Point, _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1]._pointType));
                        _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1]._pointType = ProfilePointType.Point;
                        _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1].NotifyPropertyChanged("Type");
                    }
                }
                else if (previousType == ProfilePointType.LineStart)
                {
                    if (this != _owner.ControlPoints.Last())
                    {
                        _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this) + 1, GetType().GetProperty("Type"), ProfilePointType.Point, _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1]._pointType));
                        _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1]._pointType = ProfilePointType.Point;
                        _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1].NotifyPropertyChanged("Type");
                    }
                }
            }
            else if (newType == ProfilePointType.LineStart)
            {
                if (this != _owner.ControlPoints.Last() && _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1].Type == ProfilePointType.Point)
                {
                    _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this) + 1, GetType().GetProperty("Type"), ProfilePointType.LineEnd, _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1]._pointType));
                    _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1]._pointType = ProfilePointType.LineEnd;
                    _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1].NotifyPropertyChanged("Type");
                }
            }
            else if (newType == ProfilePointType.LineEnd)
            {
                if (this != _owner.ControlPoints.First() && _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1].Type == ProfilePointType.Point)
                {
                    _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this) - 1, GetType().GetProperty("Type"), ProfilePointType.LineStart, _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1]._pointType));
                    _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1]._pointType = ProfilePointType.LineStart;
                    _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1].NotifyPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// No-op if the owner is unchanged. The new sector must be non-null because its
        /// Interpolator becomes the coordinate transform, and T and X are notified because they
        /// depend on that transform.
        /// </summary>
        public void AssignOnwer(BasePiecewiseCurve sector)
        {
            if (_owner != sector)
            {
                _owner = sector;
                _T2X = sector.Interpolator as ICoordTransform;
                NotifyPropertyChanged("T");
                NotifyPropertyChanged("X");
            }
        }

        public void RaiseChangedEvent(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// A first point cannot end a line, so a LineEnd there is reported as Point.
        /// </summary>
        protected static ProfilePointType ConvertPoint(BasePiecewiseProfileControlPoint point, BasePiecewiseCurve sector)
        {
            if (point == sector.ControlPoints.First() && point.Type == ProfilePointType.LineEnd)
                return ProfilePointType.Point;
            else
                return point.Type;
        }

        /// <summary>
        /// A first point cannot start a linear segment, so Linear there is reported as Deg5.
        /// </summary>
        protected static PiecewiseCurve.SegmentType ConvertCustomSegmentType(BasePiecewiseProfileControlPoint point, BasePiecewiseCurve sector)
        {
            if (point == sector.ControlPoints.First() && point.CustomSegmentType == PiecewiseCurve.SegmentType.Linear)
                return PiecewiseCurve.SegmentType.Deg5;
            else
                return point.CustomSegmentType;
        }

        /// <summary>
        /// Text form of the point's fields, with each subclass choosing which values to write.
        /// </summary>
        public abstract string ToString(string delimiter);

        public abstract string ToString(uint id);
    }
}
