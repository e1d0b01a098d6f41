using System.Collections.Generic;
using System;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;
using System.Collections.ObjectModel;
using Jalvador.BaseLib;
using System.Linq;

namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// This provides a base implementation for all dot plot sin curves, i.e. all profiles that consist of a number of dots.
    /// Normally the <see cref="LeadIn"/> and <see cref="LeadOut"/> ControlPoints are sufficient to describe all aspects of such
    /// profiles.
    /// </summary>
    public abstract class BaseSinCurve : Curve
    {
        /// <summary>
        /// Gets all ControlPoints of this profile when it is selected for editing in the BellaDexHost.
        /// </summary>
        public IEnumerable<ProfileControlPoint> ControlPoints
        {
            get
            {
                return _controlPoints;
            }
        }
        protected ObservableCollection<ProfileControlPoint> _controlPoints = new ObservableCollection<ProfileControlPoint>();

        private double _baseDistance = 100;
        private double _excitationDistance = 50;

        private double _leadIn = 30;
        private double _leadOut = 30;
        private int _moveAxis = 1;
        private int _linkAxis;
        private double _linkDistance = 500;
        private LinkOptionsValues _linkOptions;
        private double _linkStartPos;

        protected BaseSinCurve(ICurveContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Gets or sets the length(s) used inside the profilers start and end section to assume that the curve may cross this distance. I.e. this
        /// is the distance used by the profiler to ensure that the profile will have a constant speed within those sections.
        /// </summary>
        /// <remarks>This is the distance of the base sin (see <see cref="ExcitationDistance"/>). The combined distance can be
        /// retrieved using <see cref="TotalDistance"/>.</remarks>
        public double BaseDistance
        {
            get { return _baseDistance; }
            set
            {
                if (_baseDistance != value)
                {
                    IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<double>(this.GetType().GetProperty("BaseDistance"), value, _baseDistance);
                    _undoManager.OnActionExecuted(action);
                    _baseDistance = value;
                    NotifyPropertyChanged("BaseDistance");
                    NotifyPropertyChanged("TotalDistance");
                }
            }
        }

        /// <summary>
        /// Gets or sets the length(s) used inside the profilers start and end section to assume that the curve may cross this distance. I.e. this
        /// is the distance used by the profiler to ensure that the profile will have a constant speed within those sections.
        /// </summary>
        /// <remarks>This is the distance of the excitation sin (see <see cref="BaseDistance"/>). The combined distance can be
        /// retrieved using <see cref="TotalDistance"/>.</remarks>
        public double ExcitationDistance
        {
            get { return _excitationDistance; }
            set
            {
                if (_excitationDistance != value)
                {
                    IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<double>(this.GetType().GetProperty("ExcitationDistance"), value, _excitationDistance);
                    _undoManager.OnActionExecuted(action);
                    _excitationDistance = value;
                    NotifyPropertyChanged("ExcitationDistance");
                    NotifyPropertyChanged("TotalDistance");
                }
            }
        }

        /// <summary>
        /// Gets the sum of <see cref="BaseDistance"/> and <see cref="ExcitationDistance"/>.
        /// </summary>
        public double TotalDistance
        {
            get { return _baseDistance + _excitationDistance; }
        }

        /// <summary>
        /// Gets or sets the length of the accelerating period at the begin of the curve of the <see cref="TableLength"/>.
        /// </summary>
        public double LeadIn
        {
            get
            {
                return _leadIn;
            }
            set
            {
                // Clamped to 0..100 - LeadOut so lead-in and lead-out never overlap, e.g. LeadOut
                // 30 caps LeadIn at 70.
                if (value < 0)
                    value = 0;
                if (value > 100 - _leadOut)
                    value = 100 - _leadOut;
                // Compared after clamping, so an out-of-range request that clamps to the current
                // value records no undo action.
                if (_leadIn != value)
                {
                    // The undo action is recorded before the field changes so it holds the old
                    // value.
                    IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<double>(this.GetType().GetProperty("LeadIn"), value, _leadIn);
                    _undoManager.OnActionExecuted(action);
                    _leadIn = value;
                    NotifyPropertyChanged("LeadIn");
                }
            }
        }

        /// <summary>
        /// Gets or sets the length of the deccelerating period at the end of the curve of the <see cref="TableLength"/>.
        /// </summary>
        public double LeadOut
        {
            get
            {
                return _leadOut;
            }
            set
            {
                if (value < 0)
                    value = 0;
                // Mirrors the LeadIn rule: LeadOut is capped at 100 - LeadIn.
                if (value > 100 - _leadIn)
                    value = 100 - _leadIn;
                if (_leadOut != value)
                {
                    IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<double>(this.GetType().GetProperty("LeadOut"), value, _leadOut);
                    _undoManager.OnActionExecuted(action);
                    _leadOut = value;
                    NotifyPropertyChanged("LeadOut");
                }
            }
        }

        public override OutputType OutputType
        {
            get
            {
                return base.OutputType;
            }
            set
            {
                // FlexLink forces MoveType None and TableLength 100; these writes go through their
                // setters and record their own undo actions.
                base.OutputType = value;
                if (value == OutputType.FlexLink)
                {
                    MoveType = MovementType.None;
                    TableLength = 100;
                }
            }
        }

        public override MovementType MoveType
        {
            get
            {
                return base.MoveType;
            }
            set
            {
                // While FlexLink is active only None is accepted; other values are silently
                // ignored.
                if (OutputType != OutputType.FlexLink || value == MovementType.None)
                {
                    base.MoveType = value;
                }
            }
        }

        public override double MinLogicalX
        {
            get { return 0; }
            internal set { }
        }

        public override double MaxLogicalX
        {
            get { return TableLength; }
            // Setter is empty: the range always follows TableLength.
            internal set { }
        }

        public override CurveComponent CurveComponents
        {
            get { return CurveComponent.All; }
        }

        public int MoveAxis
        {
            get { return _moveAxis; }
            set
            {
                if (value != _moveAxis)
                {
                    // Moving onto the link axis is refused, but the change notification still
                    // fires so a bound view snaps back to the kept value.
                    if (value != _linkAxis)
                    {
                        IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<int>(this.GetType().GetProperty("MoveAxis"), value, _moveAxis);
                        _undoManager.OnActionExecuted(action);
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
                    IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<double>(this.GetType().GetProperty("LinkDistance"), value, _linkDistance);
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
                    // Same rule as MoveAxis: the two axes may never be equal.
                    if (value != MoveAxis)
                    {
                        IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<int>(this.GetType().GetProperty("LinkAxis"), value, _linkAxis);
                        _undoManager.OnActionExecuted(action);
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
                    IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<LinkOptionsValues>(this.GetType().GetProperty("LinkOptions"), value, _linkOptions);
                    _undoManager.OnActionExecuted(action);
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
                    IUndoableAction<Curve> action = new ProfileEditAction_SetProperty<double>(this.GetType().GetProperty("LinkStartPos"), value, _linkStartPos);
                    _undoManager.OnActionExecuted(action);
                    _linkStartPos = value;
                    NotifyPropertyChanged("LinkStartPos");
                }
            }
        }

        /// <summary>
        /// Helper method to copy all BaseSinCurve specific properties from one curve to another.
        /// </summary>
        public static void CopyProperties(BaseSinCurve source, BaseSinCurve dest)
        {
            dest.Name = source.Name;
            dest.Index = source.Index;
            // OutputType goes before MoveType and TableLength because FlexLink overwrites both;
            // later lines then apply the source values.
            dest.OutputType = source.OutputType;
            dest.MoveType = source.MoveType;
            dest.Offset = source.Offset;
            dest.TableStart = source.TableStart;
            dest.TableLength = source.TableLength;
            dest.BaseDistance = source.BaseDistance;
            dest.ExcitationDistance = source.ExcitationDistance;
            // LeadIn and LeadOut clamp against each other, so LeadIn is applied again after
            // LeadOut in case dest still had a large LeadOut, e.g. dest LeadOut 80 caps the first LeadIn at 20.
            dest.LeadIn = source.LeadIn;
            dest.LeadOut = source.LeadOut;
            dest.LeadIn = source.LeadIn;
            // MoveAxis and LinkAxis refuse equal values, so when the axes are swapped LinkAxis
            // first moves to a value used by neither axis.
            if (dest.LinkAxis == source.MoveAxis)
                dest.LinkAxis = Math.Max(source.MoveAxis, dest.MoveAxis) + 1;
            dest.MoveAxis = source.MoveAxis;
            dest.LinkAxis = source.LinkAxis;
            dest.LinkDistance = source.LinkDistance;
            dest.LinkOptions = source.LinkOptions;
            dest.LinkStartPos = source.LinkStartPos;
            source.Move.CopyTo(dest.Move);
        }

        public override void CopyTo(Curve other)
        {
            // Events are suppressed while the many property writes run.
            using (other.SuppressEvents(true))
            {
                // Checked inside the using block, so suppression is still released when this
                // throws.
                if (!(other is BaseSinCurve))
                    throw new ArgumentException("other");
                CopyProperties(this, other as BaseSinCurve);
            }
        }
    }
}
