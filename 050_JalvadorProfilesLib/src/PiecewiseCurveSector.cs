/*
 * Keeps a piecewise profile as an ordered observable list of control points, each either a plain
 * point or one end of a LineStart/LineEnd pair. The sector hooks every point added to the list and
 * turns point changes into a single ControlPoint notification. Points check their own X moves
 * against their neighbours, swap places when one end of a line pair is dragged past the other, and
 * keep neighbouring types consistent when their type changes. In ABS move type the end points' X
 * values live in MinLogicalX and MaxLogicalX, and inner points are rescaled whenever these change.
 * Table and CAM-link address setters report overlaps through InputError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.CodeGeneration;
using Jalvador.ProfilesLib.Rendering;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib
{
    public class PiecewiseCurveSector : Sector
    {
        /// <summary>
        /// The handler is attached and the output generator installed before the two default points
        /// are added. The points therefore receive this sector's generator as their coordinate
        /// transform and are hooked by OnControlPointsCollectionChanged as they arrive.
        /// </summary>
        public PiecewiseCurveSector(bool generatePoints)
        {
            using (SuppressEvents(generatePoints))
            {
                base.OutputType = OutputType;
                ControlPoints.CollectionChanged += OnControlPointsCollectionChanged;

                SetOutputGenerator(new PiecewiseCurveOutputGenerator(this, generatePoints));
                // Default curve: raw X 0 at position 0 and raw X 1 at position 100, both with zero
                // speed and acceleration.
                ControlPoints.Add(new PiecewiseProfileControlPoint(this, 0, 0, 0, 0, ProfilePointType.Point));
                ControlPoints.Add(new PiecewiseProfileControlPoint(this, 1, 100, 0, 0, ProfilePointType.Point));
            }
        }

        #region Overrides

        /// <summary>
        /// Each point re-raises X after a move property change so anything bound to it reads the
        /// value again.
        /// </summary>
        protected override void OnMovePropertyChanged(string propertyName)
        {
            base.OnMovePropertyChanged(propertyName);

            using (SuppressEvents(false))
            {
                foreach (PiecewiseProfileControlPoint point in _controlPoints)
                {
                    point.RaiseChangedEvent("X");
                }
            }
        }

        /// <summary>
        /// Unhooks removed points and hooks added ones, so points feed
        /// OnControlPointPropertyChanged from the moment they are added. Points whose coordinate
        /// transform is still null, such as those built without an owner, are attached to this
        /// sector. Every collection change raises ControlPoint once.
        /// </summary>
        private void OnControlPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            using (SuppressEvents(true))
            {
                if (e.OldItems != null)
                {
                    foreach (PiecewiseProfileControlPoint item in e.OldItems.OfType<PiecewiseProfileControlPoint>())
                    {
                        item.PropertyChanged -= OnControlPointPropertyChanged;
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (PiecewiseProfileControlPoint item in e.NewItems.OfType<PiecewiseProfileControlPoint>())
                    {
                        item.PropertyChanged += OnControlPointPropertyChanged;
                        if (item._tableToXscale == null)
                        {
                            item.AssignOnwer(this);
                        }
                    }
                }

                NotifyPropertyChanged("ControlPoint");
            }
        }

        /// <summary>
        /// Only X, Position, Speed, Acceleration and Type are forwarded as ControlPoint; other
        /// point notifications such as RelativeX are not.
        /// </summary>
        void OnControlPointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Get notified when points got swapped
            if (e.PropertyName == "X" || e.PropertyName == "Position" || e.PropertyName == "Speed" || e.PropertyName == "Acceleration" || e.PropertyName == "Type")
            {
                NotifyPropertyChanged("ControlPoint"); 
            }
        }

        /// <summary>
        /// Applies only in ABS move type. Each inner point's X is mapped into the logical range to
        /// give its new relative X, while the first and last points only re-raise X. Example: with
        /// MinLogicalX 0 and MaxLogicalX 200, a point whose X reads 50 gets relative X (50 - 0) /
        /// 200 = 0.25.
        /// </summary>
        private void RecalcControlPointX()
        {
            if (MoveType == MoveType.ABS)
            {
                using (SuppressEvents(true))
                {
                    double logicalRange = (double)_maxLogicalX - _minLogicalX;
                    foreach (PiecewiseProfileControlPoint controlPoint in ControlPoints)
                    {
                        if (controlPoint != ControlPoints.First() && controlPoint != ControlPoints.Last())
                        {
                            double newRelativeX = controlPoint.X;

                            newRelativeX -= _minLogicalX;
                            newRelativeX /= logicalRange;

                            controlPoint.ForceRelativeX(newRelativeX);
                        }
                        else
                        {
                            controlPoint.RaiseChangedEvent("X");
                        }
                    }
                }
            }
        }

        public override void ApplyOperator(ISectorOperator visitor)
        {
            visitor.ApplyOn(this);
        }

        public override ProfileClass ProfileClass
        {
            get { return ProfileClass.PiecewiseCurve; }
        }

        public override uint TableLength
        {
            get { return base.TableLength; }
            set
            {
                // The check only sets InputError; the new length is stored even when the ranges
                // overlap.
                ValidateTableRanges(CamLinkInput, _controlPoints.Count, TableStart, value);
                base.TableLength = value;

                // Points re-raise X after the length changes so bound views read it again.
                using (SuppressEvents(false))
                {
                    foreach(PiecewiseProfileControlPoint point in ControlPoints)
                    {
                        point.RaiseChangedEvent("X");
                    }
                }
            }
        }

        /// <summary>
        /// Copies settings and control points into another PiecewiseCurveSector and throws
        /// ArgumentException for any other sector type. The logical range changes get explicit undo
        /// entries because their setters record none. The previous point list is saved so that one
        /// ProfileEditAction_CopyControlPoints entry can restore it.
        /// </summary>
        public override void CopyTo(Sector other)
        {
            using (other.SuppressEvents(true))
            {
                if (!(other is PiecewiseCurveSector))
                    throw new ArgumentException("other");

                PiecewiseCurveSector copy = other as PiecewiseCurveSector;

                copy.OutputType = OutputType;
                copy.MoveType = MoveType;
                copy.Offset = Offset;
                copy.TableStart = TableStart;
                // TableStart and TableLength are validated against the copy's current CAM-link
                // input and point count, which are copied only afterwards.
                copy.TableLength = TableLength;
                copy._undoManager.OnActionExecuted( new ProfileEditAction_SetProperty<double>(copy.GetType().GetProperty("MinLogicalX"), this.MinLogicalX, copy.MinLogicalX) );
                copy.MinLogicalX = this.MinLogicalX;
                copy._undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(copy.GetType().GetProperty("MaxLogicalX"), MaxLogicalX, copy.MaxLogicalX));
                copy.MaxLogicalX = MaxLogicalX;
                copy.CamLinkInput = CamLinkInput;
                Move.CopyTo(copy.Move);

                // Points are copied with the target as owner rather than shared, so the target's
                // collection handler hooks its own instances.
                List<PiecewiseProfileControlPoint> oldPoints = copy.ControlPoints.ToList();
                
                copy.ControlPoints.Clear();

                foreach (var item in _controlPoints)
                {
                    PiecewiseProfileControlPoint p = item.Copy(copy) as PiecewiseProfileControlPoint;
                    copy.ControlPoints.Add(p);
                }

                copy.UndoManager.OnActionExecuted(new ProfileEditAction_CopyControlPoints(oldPoints));
            }
        }

        public override uint TableStart
        {
            get
            {
                return base.TableStart;
            }
            set
            {
                ValidateTableRanges(CamLinkInput, _controlPoints.Count, value, TableLength);
                base.TableStart = value;
            }
        }

        #endregion

        #region Properties

        public ObservableCollection<PiecewiseProfileControlPoint> ControlPoints
        {
            get { return _controlPoints; }
        }

        /// <summary>
        /// MinLogicalX and MaxLogicalX are set only from inside the library. Setting a different
        /// value rescales inner points through RecalcControlPointX, without raising a property
        /// notification or recording undo.
        /// </summary>
        public double MinLogicalX
        {
            get { return _minLogicalX; }
            internal set
            {
                if (_minLogicalX != value)
                {
                    _minLogicalX = value;
                    RecalcControlPointX();
                }
            }
        }

        public double MaxLogicalX
        {
            get { return _maxLogicalX; }
            internal set
            {
                if (_maxLogicalX != value)
                {
                    _maxLogicalX = value;
                    RecalcControlPointX();
                }
            }
        }

        public uint CamLinkInput
        {
            get { return _camLinkInput; }
            set
            {
                if (_camLinkInput != value)
                {
                    // Validation runs with the new input first; the undo entry (new value, then
                    // old) is recorded before the value is stored. An overlap is reported, not
                    // refused.
                    ValidateTableRanges(value, _controlPoints.Count, TableStart, TableLength);

                    _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<uint>(GetType().GetProperty("CamLinkInput"), value, this._camLinkInput));
                    _camLinkInput = value;
                    NotifyPropertyChanged("CamLinkInput");
                }
            }
        }

        /// <summary>
        /// Treats the CAM-link block as camLinkInput up to camLinkInput + 10 per control point, and
        /// the table as tableStart up to tableStart + tableLength, both ends included. An overlap
        /// is flagged when any end of one block lies inside the other. Example: the default input
        /// 500 with two points spans 500 to 520. A table starting at 0 with length 500 ends at 500
        /// and overlaps; with length 499 it ends at 499 and does not.
        /// </summary>
        private void ValidateTableRanges(uint camLinkInput, int numControlPoints, uint tableStart, uint tableLength)
        {
            uint camLinkInputEndAddress = camLinkInput;
            uint camLinkInputStartAddress = camLinkInputEndAddress + (uint)(10 * numControlPoints);

            uint tableEnd = tableStart + tableLength;

            if (((camLinkInputEndAddress >= tableStart) && (camLinkInputEndAddress <= tableEnd))
                || ((camLinkInputStartAddress >= tableStart) && (camLinkInputStartAddress <= tableEnd))
                || ((tableStart >= camLinkInputEndAddress) && (tableStart <= camLinkInputStartAddress))
                || ((tableEnd >= camLinkInputEndAddress) && (tableEnd <= camLinkInputStartAddress)))
            {
                InputError = Properties.Localizable.StrOverlappingCAMLINKInputAndOutputTABLEAddresses;
            }
            else
            {
                InputError = string.Empty;
            }
        }

        public bool HasInputError { get { return !string.IsNullOrEmpty(_inputError); } }

        /// <summary>
        /// An empty string means no error; a change raises both InputError and HasInputError so
        /// bindings on either refresh.
        /// </summary>
        public string InputError
        {
            get { return _inputError; }
            private set
            {
                if (_inputError != value)
                {
                    _inputError = value;
                    NotifyPropertyChanged("InputError");
                    NotifyPropertyChanged("HasInputError");
                }
            }
        }

        #endregion

        #region fields

        /// <summary>
        /// Defaults: a logical range of 0 to 100 and the CAM-link input at 500.
        /// </summary>
        private double _minLogicalX;
        private ObservableCollection<PiecewiseProfileControlPoint> _controlPoints = new ObservableCollection<PiecewiseProfileControlPoint>();
        private double _maxLogicalX = 100;
        private uint _camLinkInput = 500;
        private string _inputError = String.Empty;

        #endregion

        /// <summary>
        /// Control point belonging to a PiecewiseCurveSector. Its X, Position, Speed, Acceleration
        /// and Type setters record undo entries on the owner, and the X and Type setters keep line
        /// pairs consistent with neighbouring points.
        /// </summary>
        public class PiecewiseProfileControlPoint :
                ProfileControlPoint
        {
            public PiecewiseCurveSector Owner { get { return _owner; } }
            private PiecewiseCurveSector _owner;
            private ProfilePointType _pointType;

            #region C'Tor
            /// <summary>
            /// The owner's output generator becomes the coordinate transform when it implements
            /// ICoordTransform; with no owner the transform stays null until AssignOnwer runs.
            /// </summary>
            public PiecewiseProfileControlPoint(PiecewiseCurveSector owner, double rawX, double position, double speed, double acceleration, ProfilePointType type)
                : base(rawX, (owner == null) ? null : owner.OutputGenerator as ICoordTransform, position, speed, acceleration)
            {
                _owner = owner;
                _pointType = type;
            }
            #endregion

            #region Profile Point Members

            public override double X
            {
                get
                {
                    return base.X;
                }
                set
                {
                    PiecewiseProfileControlPoint swapWith = null;
                    double oldValue = this.X;
                    // ValidateNewX decides whether the move is allowed and whether it crosses the
                    // paired neighbour.
                    if (ValidateNewX(value, out swapWith))
                    {
                        using (_owner.SuppressEvents(true))
                        {
                            // Crossing a line partner exchanges the two points in the list, then
                            // gives LineStart to whichever ends up with the smaller X. Example: P
                            // at 10 (LineStart) is followed by Q at 20 (LineEnd). Setting Q to 5
                            // moves P to Q's index with Q before it, and since 5 < 10, Q becomes
                            // LineStart and P LineEnd.
                            if (swapWith != null)
                            {
                                int oldIndex = _owner.ControlPoints.IndexOf(this);
                                int swapIndex = _owner.ControlPoints.IndexOf(swapWith);

                                if (oldIndex != -1 && swapIndex != -1)
                                {
                                    _owner.ControlPoints.Move(swapIndex, oldIndex);

                                    if (value < swapWith.X)
                                    {
                                        this._pointType = ProfilePointType.LineStart;
                                        NotifyPropertyChanged("Type");

                                        swapWith._pointType = ProfilePointType.LineEnd;
                                        swapWith.NotifyPropertyChanged("Type");
                                    }
                                    else
                                    {
                                        swapWith._pointType = ProfilePointType.LineStart;
                                        swapWith.NotifyPropertyChanged("Type");

                                        this._pointType = ProfilePointType.LineEnd;
                                        NotifyPropertyChanged("Type");
                                    }
                                }
                            }

                            // The undo entry stores the point's index after any swap, with the new
                            // value first and the old one second.
                            _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("X"), value, oldValue));
                
                            // In ABS mode the X of the first and last points is not written here;
                            // it becomes the sector's MinLogicalX or MaxLogicalX, which rescales
                            // the inner points. Inner points, and every point in other modes,
                            // store the value directly.
                            if (_owner.MoveType != MoveType.ABS)
                            {
                                base.X = value;
                            }
                            else if (this == _owner.ControlPoints.First())
                            {
                                _owner.MinLogicalX = value;
                            }
                            else if (this == _owner.ControlPoints.Last())
                            {
                                _owner.MaxLogicalX = value;
                            }
                            else
                            {
                                base.X = value;
                            }
                        }
                    }
                    else
                    {
                        // A refused value is logged, and X is re-raised so listeners read the
                        // unchanged stored value.
                        Logger.LogMessage(LogMessageType.Error, String.Format(Properties.Localizable.StrInvalidXValueForControlPoint_0_, value), null);
                        NotifyPropertyChanged("X");
                    }
                }
            }

            public override double Position
            {
                get
                {
                    return base.Position;
                }
                set
                {
                    // Only a real change is recorded; the undo entry takes the new value first and
                    // the current one second, before the base stores it.
                    if (this.Position != value)
                    {
                        _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("Position"), value, this.Position));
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
                    if (this.Speed != value)
                    {
                        _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("Speed"), value, this.Speed));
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
                    if (this.Acceleration != value)
                    {
                        _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("Acceleration"), value, this.Acceleration));
                        base.Acceleration = value;
                    }
                }
            }

            /// <summary>
            /// Writes the raw relative X directly, bypassing ValidateNewX, neighbour swaps and
            /// undo. RecalcControlPointX uses it to rescale inner points, and RelativeX and X are
            /// raised only when the value changes.
            /// </summary>
            public void ForceRelativeX(double relativeX)
            {
                if (_x != relativeX)
                {
                    _x = relativeX;
                    NotifyPropertyChanged("RelativeX");
                    NotifyPropertyChanged("X");
                }
            }

            /// <summary>
            /// Returns false for a locked point or for a move that would reach or pass a neighbour
            /// it may not swap with. A point may cross its predecessor only if it is a LineEnd, and
            /// its successor only if it is a LineStart. It may never land on the same X or pass the
            /// point beyond; when a crossing is allowed, swapWith names that neighbour. Points
            /// without an owner, or not in the list, accept any value.
            /// </summary>
            private bool ValidateNewX(double x, out PiecewiseProfileControlPoint swapWith)
            {
                swapWith = null;

                if (IsXLocked)
                    return false;

                if (_owner != null)
                {
                    PiecewiseProfileControlPoint pred = null, succ = null;

                    int thisIndex = _owner.ControlPoints.IndexOf(this);
                    if (thisIndex < 0)
                        return true;

                    if (this != _owner.ControlPoints.First())
                    {
                        pred = _owner.ControlPoints[thisIndex - 1];

                        if (x <= pred.X)
                        {
                            // if we aren't allowed to change the predecessor, this is no valid change
                            if (this.Type != ProfilePointType.LineEnd || (x == pred.X))
                                return false;
                            // nor may it pass the point before the predecessor
                            if (thisIndex >= 2 && x <= _owner.ControlPoints[thisIndex - 2].X)
                                return false;

                            // this is a swap operation
                            swapWith = pred;
                            return true;
                        }
                    }
                    
                    if (this != _owner.ControlPoints.Last())
                    {
                        succ = _owner.ControlPoints[thisIndex + 1];

                        if (x >= succ.X)
                        {
                            // if we aren't allowed to change the successor, this is no valid change
                            if (this.Type != ProfilePointType.LineStart || (x == succ.X))
                                return false;
                            // nor may it pass the point after the successor
                            if (thisIndex + 2 < _owner.ControlPoints.Count && x >= _owner.ControlPoints[thisIndex + 2].X)
                                return false;

                            // this is a swap operation
                            swapWith = succ;
                            return true;
                        }
                    }

                    // The new X lies strictly between both neighbours, so it is accepted without a
                    // swap.
                    return true;
                }

                return true;
            }
            #endregion

            public bool IsFirst { get { return _owner.ControlPoints.First() == this; } }
            public bool IsLast { get { return _owner.ControlPoints.Last() == this; } }
            /// <summary>
            /// True only for an inner point whose successor is also inner. A Point qualifies when
            /// the successor is not already a LineStart; a LineStart qualifies when the successor
            /// is its LineEnd. So a line can never begin at the first point or end at the last.
            /// </summary>
            public bool CanBeLineStart
            {
                get
                {
                    int index = _owner.ControlPoints.IndexOf(this);
                    if (index < 0)
                        return false;

                    PiecewiseProfileControlPoint succ = null;

                    if (IsFirst)
                        return false;

                    if (this != _owner.ControlPoints.Last())
                    {
                        succ = _owner.ControlPoints[index + 1];
                        return ((this.Type == ProfilePointType.Point) && !succ.IsLast && (succ.Type != ProfilePointType.LineStart))
                               || ((this.Type == ProfilePointType.LineStart) && (succ.Type == ProfilePointType.LineEnd) && !succ.IsLast);
                    }

                    return false;
                }
            }
            /// <summary>
            /// Mirror of CanBeLineStart: true for an inner point whose predecessor is also inner.
            /// That is either a Point following anything but a LineEnd, or a LineEnd following its
            /// LineStart.
            /// </summary>
            public bool CanBeLineEnd
            {
                get
                {
                    int index = _owner.ControlPoints.IndexOf(this);
                    if (index < 0)
                        return false;

                    PiecewiseProfileControlPoint pred = null;

                    if (IsLast)
                        return false;

                    if (this != _owner.ControlPoints.First())
                    {
                        pred = _owner.ControlPoints[index - 1];
                        return ((this.Type == ProfilePointType.Point) && !pred.IsFirst && (pred.Type != ProfilePointType.LineEnd))
                               || ((this.Type == ProfilePointType.LineEnd) && (pred.Type == ProfilePointType.LineStart) && !pred.IsFirst);
                    }

                    return false;
                }
            }


            public ProfilePointType Type
            {
                get
                {
                    return _pointType;
                }
                set
                {
                    // Only a real change does anything. The neighbour fix-ups record their own
                    // undo entries inside FixNeighbours, so this point's entry is recorded after
                    // them.
                    if (_pointType != value)
                    {
                        ProfilePointType oldType = _pointType;

                        using (_owner.SuppressEvents(true))
                        {
                            _pointType = value;
                            FixNeighbours(oldType, value);
                            NotifyPropertyChanged("Type");
                        }

                        _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this), GetType().GetProperty("Type"), value, oldType));
                    }
                }
            }

            /// <summary>
            /// Keeps pairs consistent. Dropping back to Point from LineEnd or LineStart turns the
            /// matching neighbour back into a Point. Becoming LineStart or LineEnd turns a
            /// plain-Point successor or predecessor into the partner. Neighbours are changed
            /// through _pointType, not Type, so their own FixNeighbours does not run, and each
            /// change is recorded in undo before it is made.
            /// </summary>
            private void FixNeighbours(ProfilePointType previousType, ProfilePointType newType)
            {
                if (newType == ProfilePointType.Point)
                {
                    if (previousType == ProfilePointType.LineEnd)
                    {
                        // remove pred as line start
                        if (this != _owner.ControlPoints.First())
                        {
                            _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this) - 1, GetType().GetProperty("Type"), ProfilePointType.Point, _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1]._pointType));

                            _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1]._pointType = ProfilePointType.Point;
                            _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1].NotifyPropertyChanged("Type");
                        }
                    }
                    else if (previousType == ProfilePointType.LineStart)
                    {
                        // remove succ as line end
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
                    // check for succ
                    if (this != _owner.ControlPoints.Last())
                    {
                        // A successor that is already a LineStart or LineEnd is left unchanged.
                        if (_owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1].Type == ProfilePointType.Point)
                        {
                            _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this) + 1, GetType().GetProperty("Type"), ProfilePointType.LineEnd, _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1]._pointType));

                            _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1]._pointType = ProfilePointType.LineEnd;
                            _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) + 1].NotifyPropertyChanged("Type");
                        }
                    }
                }
                else if (newType == ProfilePointType.LineEnd)
                {
                    // check for pred
                    if (this != _owner.ControlPoints.First())
                    {
                        if (_owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1].Type == ProfilePointType.Point)
                        {
                            _owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<ProfilePointType>(_owner.ControlPoints.IndexOf(this) - 1, GetType().GetProperty("Type"), ProfilePointType.LineStart, _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1]._pointType));

                            _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1]._pointType = ProfilePointType.LineStart;
                            _owner.ControlPoints[_owner.ControlPoints.IndexOf(this) - 1].NotifyPropertyChanged("Type");
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a separate point with the same raw X, values and type; the owner is null when
            /// the given sector is not a PiecewiseCurveSector.
            /// </summary>
            public override ProfilePoint Copy(Sector owner)
            {
                return new PiecewiseProfileControlPoint(owner as PiecewiseCurveSector, _x, _position, _speed, _acceleration, Type);
            }

            /// <summary>
            /// Moves the point to another sector, takes that sector's generator as the coordinate
            /// transform, then re-raises RelativeX and X. Assigning the current owner again does
            /// nothing.
            /// </summary>
            public void AssignOnwer(PiecewiseCurveSector sector)
            {
                if (_owner != sector)
                {
                    _owner = sector;
                    _tableToXscale = sector.OutputGenerator as ICoordTransform;

                    NotifyPropertyChanged("RelativeX");
                    NotifyPropertyChanged("X");
                }
            }

            /// <summary>
            /// Lets the sector raise a notification on this point from outside.
            /// </summary>
            public void RaiseChangedEvent(string propertyName)
            {
                NotifyPropertyChanged(propertyName);
            }

            /// <summary>
            /// A first point typed LineEnd is written as a plain Point; every other point keeps its
            /// type.
            /// </summary>
            private static ProfilePointType ConvertPoint(PiecewiseProfileControlPoint point, PiecewiseCurveSector sector)
            {
                if (point == sector.ControlPoints.First() && point.Type == ProfilePointType.LineEnd)
                {
                    return ProfilePointType.Point;
                }
                return point.Type;
            }

            /// <summary>
            /// Writes X, Position, Speed and Acceleration with four decimals, plus the exported
            /// type, joined by the given delimiter.
            /// </summary>
            public string ToString(string delimiter)
            {
                return string.Format("{0}{5}{1}{5}{2}{5}{3}{5}{4}", BasicCodeHelper.DoubleToString(X, "F4"), BasicCodeHelper.DoubleToString(Position, "F4"), BasicCodeHelper.DoubleToString(Speed, "F4"),
                    BasicCodeHelper.DoubleToString(Acceleration, "F4"), ConvertPoint(this, Owner), delimiter);
            }

            /// <summary>
            /// Writes id, relative X, position, speed, acceleration and type separated by
            /// semicolons; relative X is written in full precision, the others with F4.
            /// </summary>
            public string ToString(uint id)
            {
                // The type column goes through ConvertPoint, as in the delimiter overload.
                return string.Format("{0};{1};{2};{3};{4};{5}", id, BasicCodeHelper.DoubleToString(RelativeX), BasicCodeHelper.DoubleToString(Position, "F4"), BasicCodeHelper.DoubleToString(Speed, "F4"),
                    BasicCodeHelper.DoubleToString(Acceleration, "F4"), PiecewiseCurveSector.PiecewiseProfileControlPoint.ConvertPoint(this, this.Owner));


            }
        }
    }
}
