/*
 * Models the points of a motion profile. Each point keeps an x relative to its sector plus
 * position, speed and acceleration, and turns that x into table units through an optional
 * ICoordTransform; editable control points add lock, selection and error state. The sine control
 * points store no x of their own: they read and write a percentage property of a target sector
 * (lead-in, lead-out, idle-in, idle-out) and map it through SinCurveControlPointScale, which
 * scales by the generator's MaxTablePointValue. The offset variants map lead phases only into the
 * span between the idle phases, and target changes are relayed as X, RelativeX and DirectValue
 * notifications.
 */
using System;
using System.Linq;
using System.Text;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Rendering;
using Jalvador.ProfilesLib.Properties;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib
{
    /// <summary>
    /// Defines points of the final curve
    /// </summary>
    public class ProfilePoint : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Relative x; it is converted to table units only when X is read.
        /// </summary>
        protected double _x;
        /// <summary>
        /// May be null, in which case X returns the stored relative value unchanged.
        /// </summary>
        internal ICoordTransform _tableToXscale;
        protected double _position;
        protected double _speed;
        protected double _acceleration;

        /// <summary>
        /// The x argument is stored as given, without passing through the transform; only the X
        /// setter converts from table units.
        /// </summary>
        internal ProfilePoint(double relativeX, ICoordTransform tableToXscale,
            double position, double speed, double acceleration)
        {
            _x = relativeX;
            _tableToXscale = tableToXscale;
            _position = position;
            _speed = speed;
            _acceleration = acceleration;
        }

        /// <summary>
        /// Goes through the property setters, so each of the three values raises its own change
        /// notification, and only if it actually differs.
        /// </summary>
        public virtual void Set(double position, double speed, double acceleration)
        {
            this.Position = position;
            this.Speed = speed;
            this.Acceleration = acceleration;
        }

        /// <summary>
        /// The base copy ignores owner and reuses the same transform instance, so the copy's X
        /// keeps following the original's scale.
        /// </summary>
        public virtual ProfilePoint Copy(Sector owner)
        {
            return new ProfilePoint(_x, _tableToXscale, _position, _speed, _acceleration);
        }

        /// <summary>
        /// The relative x value (values between 0.0 and 1.0)
        /// </summary>
        public virtual double RelativeX { get { return _x; } }

        /// <summary>
        /// X is the table-unit view of _x, while RelativeX returns _x itself.
        /// </summary>
        public virtual double X
        {
            get 
            {
                // y is a dummy because the transforms shown change only x. With a transform of
                // x*scale+min where min is 10 and max is 110, a relative 0.25 reads as 0.25*100+10
                // = 35.
                double x = _x, y = 0;
                if ( _tableToXscale != null )
                    _tableToXscale.Convert(ref x, ref y); 
                return x;
            }
            set
            {
                double x = value;
                if (_tableToXscale != null)
                {
                    double y = 0;
                    // ConvertBack turns the table value into relative form before the comparison,
                    // so assigning 35 with min 10 and scale 100 stores 0.25.
                    _tableToXscale.ConvertBack(ref x, ref y);
                }
                // Exact double comparison; only a real change updates _x, and both RelativeX and X
                // are raised because both come from the same field.
                if (x != _x)
                {
                    _x = x;
                    NotifyPropertyChanged("RelativeX");
                    NotifyPropertyChanged("X");
                }
            }
        }


        /// <summary>
        /// Position, Speed and Acceleration are stored without any transform; each setter raises
        /// its event only when the new value differs.
        /// </summary>
        public virtual double Position
        {
            get { return _position; }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    NotifyPropertyChanged("Position");
                }
            }
        }

        public virtual double Speed
        {
            get { return _speed; }
            set
            {
                if (_speed != value)
                {
                    _speed = value;
                    NotifyPropertyChanged("Speed");
                }
            }
        }

        public virtual double Acceleration
        {
            get { return _acceleration; }
            set
            {
                if (_acceleration != value)
                {
                    _acceleration = value;
                    NotifyPropertyChanged("Acceleration");
                }
            }
        }
    }


    /// <summary>
    /// Point that can be edited (user-defined control point)
    /// </summary>
    public class ProfileControlPoint : ProfilePoint
    {
        /// <summary>
        /// The lock flags are only stored and announced here; nothing in this class stops X or
        /// Position from changing while a point is locked.
        /// </summary>
        private bool _isXLocked;
        private bool _isYLocked;
        private bool _isSelected;
        /// <summary>
        /// Null means no error; HasError also treats an empty string as no error.
        /// </summary>
        private string _pointError = null;


        internal ProfileControlPoint(double relativeX, ICoordTransform tableToXscale,
            double position, double speed, double acceleration)
            : base(relativeX, tableToXscale, position, speed, acceleration)
        {
            // Both flags already default to false, so these assignments raise no event.
            this.IsXLocked = this.IsYLocked = false;
        }

        public bool IsXLocked
        {
            get { return _isXLocked; }
            set
            {
                if (value != _isXLocked)
                {
                    _isXLocked = value;
                    NotifyPropertyChanged("IsXLocked");
                }
            }
        }

        public bool IsYLocked
        {
            get { return _isYLocked; }
            set
            {
                if (value != _isYLocked)
                {
                    _isYLocked = value;
                    NotifyPropertyChanged("IsYLocked");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public string PointError
        {
            get { return _pointError; }
            set
            {
                if (_pointError != value)
                {
                    _pointError = value;
                    NotifyPropertyChanged("PointError");
                    // HasError is computed from _pointError, so it must be announced together with
                    // it.
                    NotifyPropertyChanged("HasError");
                }
            }
        }

        public bool HasError
        {
            get { return !String.IsNullOrEmpty(_pointError); }
        }
    }

    /// <summary>
    /// Base for control points whose x is a percentage property of a sine sector instead of a
    /// stored value.
    /// </summary>
    public abstract class BaseSinCurveControlPoint : ProfileControlPoint
    {
        protected BaseSinCurveSector _target;
        /// <summary>
        /// Name of the target property this point mirrors; only changes to that property are
        /// relayed.
        /// </summary>
        private string _propertyName;

        /// <summary>
        /// Passes 0 for x and for the three values because X is derived from the target; Y is
        /// locked, so only the horizontal coordinate is marked editable.
        /// </summary>
        protected BaseSinCurveControlPoint(ICoordTransform scale,
           BaseSinCurveSector target, string propertyName)
            : base(0, scale, 0, 0, 0)
        {
            _propertyName = propertyName;
            _target = target;
            this.IsXLocked = false;
            this.IsYLocked = true;
            
            // With a null target no handler is attached, and the subclasses fall back to base
            // values.
            if ( target != null )
                target.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnTargetPropertyChanged);
        }

        /// <summary>
        /// All three properties are computed from the watched target property, so a change such as
        /// a new LeadIn moves the point and updates its displayed value.
        /// </summary>
        void OnTargetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == _propertyName)
            {
                NotifyPropertyChanged("X");
                NotifyPropertyChanged("RelativeX");
                NotifyPropertyChanged("DirectValue");
            }
        }


        /// <summary>
        /// Abstract so that each subclass recreates itself bound to the new owner sector instead of
        /// using the base copy, which keeps the old transform.
        /// </summary>
        public abstract override ProfilePoint Copy(Sector owner);

        public abstract string ControlValueName { get; }

        /// <summary>
        /// The raw percentage of the target property, without any table scaling.
        /// </summary>
        public abstract double DirectValue { get; set; }
    }


    #region Movement_Sin
    /// <summary>
    /// This class implements control point for leading edge of Sin and SinSpeedCurveSector
    /// </summary>
    class SinCurveControlPoint_LeadIn<T> : BaseSinCurveControlPoint
        where T : BaseSinCurveSector
    {
        /// <summary>
        /// Builds a scale from the target's generator so that X converts between percent and table
        /// units; target is dereferenced here, so it must not be null.
        /// </summary>
        public SinCurveControlPoint_LeadIn(T target):
            base(new SinCurveControlPointScale<T>(target.OutputGenerator as OutputGeneratorBase<T>), target, "LeadIn")
        {
        }

        /// <summary>
        /// Lets subclasses supply a different transform, as the OSSC variant does with its
        /// idle-phase mapping.
        /// </summary>
        protected SinCurveControlPoint_LeadIn(ICoordTransform scale, T target):
            base(scale, target, "LeadIn")
        {
        }

        /// <summary>
        /// The base field is typed as BaseSinCurveSector; this cast gives the typed target, or null
        /// if there is none.
        /// </summary>
        protected T Target { get { return _target as T; } }

        public override double X
        {
            get
            {// convert a percentage into x value
                if (Target != null)
                {
                    // Trace with MaxTablePointValue 200 and LeadIn 25: Convert gives 25*200/100 =
                    // 50 in table units.
                    double x = Target.LeadIn,
                        y = 0;
                    if (_tableToXscale != null)
                        _tableToXscale.Convert(ref x, ref y);
                    return x;
                }
                return base.X;
            }
            set
            {// convert back from x value into a percentage and set the value
                // base.X first stores the relative percentage and raises X and RelativeX. The
                // target is updated afterwards, which raises them again through
                // OnTargetPropertyChanged if the target announces the change.
                base.X = value;
                if (Target != null)
                {
                    double y = 0;
                    // value is the setter's own copy, so ConvertBack rewrites it in place: 50 with
                    // max 200 becomes 25 percent.
                    if (_tableToXscale != null)
                        _tableToXscale.ConvertBack(ref value, ref y);
                    Target.LeadIn = value;
                }
            }
        }

        public override double RelativeX
        {
            get
            {
                // Percent to fraction: LeadIn 25 gives 0.25, whatever the table length.
                if (Target != null)
                    return Target.LeadIn / 100.0;
                return base.X;
            }
        }

        public override ProfilePoint Copy(Sector owner)
        {
            // Table length should be taken from the new belongs to
            SinCurveControlPoint_LeadIn<T> newPoint = new SinCurveControlPoint_LeadIn<T>(owner as T);
            // The new point is bound to owner, so setting its X writes this point's table x into
            // owner's LeadIn through owner's own scale: X 50 with an owner max of 100 gives LeadIn
            // 50.
            newPoint.X = this.X;
            newPoint.Set(this.Position, this.Speed, this.Acceleration);
            return newPoint;
        }

        public override string ControlValueName
        {
            get { return Localizable.StrLeadInPhase_; }
        }

        public override double DirectValue
        {
            // Without a target the value reads as 0.
            get { return Target == null ? 0 : Target.LeadIn; }
            set 
            {
                // Writes only on a real change, so an equal value leaves the target untouched.
                if (Target != null)
                    if (value != DirectValue)
                        Target.LeadIn = value;
            }
        }
    }

    /// <summary>
    /// This class implements control point for trailing edge of Sin and SinSpeedCurveSector
    /// </summary>
    class SinCurveControlPoint_LeadOut<T> : BaseSinCurveControlPoint
        where T : BaseSinCurveSector
    {
        public SinCurveControlPoint_LeadOut(T target):
            base(new SinCurveControlPointScale<T>(target.OutputGenerator as OutputGeneratorBase<T>), target, "LeadOut")
        {
        }

        protected SinCurveControlPoint_LeadOut(ICoordTransform scale, T target):
            base(scale, target, "LeadOut")
        {
        }

        protected T Target { get { return _target as T; } }

        public override double X
        {
            get
            {// convert a percentage into x value
                if (Target != null)
                {
                    // LeadOut is measured from the right edge, so x is its complement: LeadOut 20
                    // gives 80 percent, which is 160 with max 200.
                    double x = 100 - Target.LeadOut,
                        y = 0;
                    if (_tableToXscale != null)
                        _tableToXscale.Convert(ref x, ref y);
                    return x;
                }
                return base.X;
            }
            set
            {// convert back from x value into a percentage and set the value
                base.X = value;
                if (Target != null)
                {
                    double y = 0;
                    if (_tableToXscale != null)
                        _tableToXscale.ConvertBack(ref value, ref y);
                    // Inverse of the getter: 160 with max 200 gives 80 percent, stored as LeadOut
                    // 100 - 80 = 20.
                    Target.LeadOut = 100 - value;
                }
            }
        }

        /// <summary>
        /// Same complement in fraction form: LeadOut 20 gives 0.8.
        /// </summary>
        public override double RelativeX
        {
            get
            {
                // change sign because on screen it goes from right to left
                if (Target != null)
                    return (100 - Target.LeadOut) / 100.0;
                return base.X;
            }
        }

        public override ProfilePoint Copy(Sector owner)
        {
            // Table length should be taken from the new belongs to
            SinCurveControlPoint_LeadOut<T> newPoint = new SinCurveControlPoint_LeadOut<T>(owner as T);
            // As in the lead-in copy, this writes owner's LeadOut through owner's scale, starting
            // from this point's table x.
            newPoint.X = this.X;
            newPoint.Set(this.Position, this.Speed, this.Acceleration);
            return newPoint;
        }

        public override string ControlValueName
        {
            get { return Localizable.StrLeadOutPhase_; }
        }

        public override double DirectValue
        {
            get { return Target == null ? 0 : Target.LeadOut; }
            set
            {
                if (Target != null)
                    if (value != Target.LeadOut)
                        Target.LeadOut = value;
            }
        }
    }
    #endregion


    #region Movement_OffsetSinSpeed

    /// <summary>
    /// Control point for the idle phase at the start of an OffsetSinSpeedConstCurveSector. It uses
    /// the plain percentage scale, so IdleIn 10 with max 200 places it at 20.
    /// </summary>
    class SinCurveControlPoint_IdleIn<T> : BaseSinCurveControlPoint
        where T : OffsetSinSpeedConstCurveSector
    {
        public SinCurveControlPoint_IdleIn(T target):
            base(new SinCurveControlPointScale<T>(target.OutputGenerator as OutputGeneratorBase<T>), target, "IdleIn")
        {
        }

        protected T Target { get { return _target as T; } }

        public override double X
        {
            get
            {// convert a percentage into x value
                if (Target != null)
                {
                    double x = Target.IdleIn,
                        y = 0;
                    if (_tableToXscale != null)
                        _tableToXscale.Convert(ref x, ref y);
                    return x;
                }
                return base.X;
            }
            set
            {// convert back from x value into a percentage and set the value
                base.X = value;
                if (Target != null)
                {
                    double y = 0;
                    if (_tableToXscale != null)
                        _tableToXscale.ConvertBack(ref value, ref y);
                    Target.IdleIn = value;
                }
            }
        }

        public override double RelativeX
        {
            get
            {
                if (Target != null)
                    return Target.IdleIn / 100.0;
                return base.X;
            }
        }

        public override ProfilePoint Copy(Sector owner)
        {
            // Table length should be taken from the new belongs to
            SinCurveControlPoint_IdleIn<T> newPoint = new SinCurveControlPoint_IdleIn<T>(owner as T);
            // Writes owner's IdleIn from this point's table x through owner's scale.
            newPoint.X = this.X;
            newPoint.Set(this.Position, this.Speed, this.Acceleration);
            return newPoint;
        }

        public override string ControlValueName
        {
            get { return Localizable.StrIdleInPhase_; }
        }

        public override double DirectValue
        {
            get
            {
                if (Target != null)
                    return ((OffsetSinSpeedConstCurveSector)Target).IdleIn;
                else
                    return 0;
            }
            set
            {
                if (Target != null)
                    if (value != ((OffsetSinSpeedConstCurveSector)Target).IdleIn)
                        Target.IdleIn = value;
            }
        }
    }


    /// <summary>
    /// Mirror of the idle-in point for the closing idle phase, measured from the right: IdleOut 20
    /// places it at 80 percent, which is 160 with max 200.
    /// </summary>
    class SinCurveControlPoint_IdleOut<T> : BaseSinCurveControlPoint
        where T : OffsetSinSpeedConstCurveSector
    {
        public SinCurveControlPoint_IdleOut(T target):
            base(new SinCurveControlPointScale<T>(target.OutputGenerator as OutputGeneratorBase<T>), target, "IdleOut")
        {
        }

        protected T Target { get { return _target as T; } }

        public override double X
        {
            get
            {// convert a percentage into x value
                if (Target != null)
                {
                    double x = 100 - Target.IdleOut,
                        y = 0;
                    if (_tableToXscale != null)
                        _tableToXscale.Convert(ref x, ref y);
                    return x;
                }
                return base.X;
            }
            set
            {// convert back from x value into a percentage and set the value
                base.X = value;
                if (Target != null)
                {
                    double y = 0;
                    if (_tableToXscale != null)
                        _tableToXscale.ConvertBack(ref value, ref y);
                    // ConvertBack yields a percentage from the left, so it is complemented back
                    // into an idle-out length.
                    Target.IdleOut = 100 - value;
                }
            }
        }

        public override double RelativeX
        {
            get
            {
                // change sign because on screen it goes from right to left
                if (Target != null)
                    return (100 - Target.IdleOut) / 100.0;
                return base.X;
            }
        }

        public override ProfilePoint Copy(Sector owner)
        {
            // Table length should be taken from the new belongs to
            SinCurveControlPoint_IdleOut<T> newPoint = new SinCurveControlPoint_IdleOut<T>(owner as T);
            // Writes owner's IdleOut through owner's scale, starting from this point's table x.
            newPoint.X = this.X;
            newPoint.Set(this.Position, this.Speed, this.Acceleration);
            return newPoint;
        }

        public override string ControlValueName
        {
            get { return Localizable.StrIdleOutPhase_; }
        }

        public override double DirectValue
        {
            get
            {
                if (Target != null)
                    return ((OffsetSinSpeedConstCurveSector)Target).IdleOut;
                else
                    return 0;
            }
            set
            {
                if (Target != null)
                    if (value != ((OffsetSinSpeedConstCurveSector)Target).IdleOut)
                        Target.IdleOut = value;
            }
        }
    }
    #endregion


    // Converts the positions to where they are in the table
    class SinCurveControlPointScale<T> : Jalvador.ProfilesLib.Rendering.ICoordTransform, IXmlSerializable
        where T : Sector
    {
        /// <summary>
        /// Generator whose MaxTablePointValue is the table width that 100 percent maps to.
        /// </summary>
        protected OutputGeneratorBase<T> _tablePointGenerator;

        public SinCurveControlPointScale(OutputGeneratorBase<T> tablePointGenerator)
        {
            _tablePointGenerator = tablePointGenerator;
        }

        #region ICoordTransform

        /// <summary>
        /// Reading MaxTablePointValue can run the generator's Update while its scales are not set
        /// yet, so the first conversion may regenerate the sector; y is left unchanged.
        /// </summary>
        public virtual void Convert(ref double x, ref double y)
        {
            // convert a percentage into x value
            x = x * _tablePointGenerator.MaxTablePointValue / 100.0;
        }

        /// <summary>
        /// With MaxTablePointValue 0 this divides by zero, which for doubles gives infinity or NaN,
        /// not an exception.
        /// </summary>
        public virtual void ConvertBack(ref double x, ref double y)
        {
            // convert back from x value into a percentage and set the value
            x = x * 100.0 / _tablePointGenerator.MaxTablePointValue;
        }

        /// <summary>
        /// readOnly and flipped are not used; the clone shares the same generator.
        /// </summary>
        public virtual Jalvador.ProfilesLib.Rendering.ICoordTransform Clone(bool readOnly, bool flipped)
        {
            return new SinCurveControlPointScale<T>(_tablePointGenerator);
        }
        #endregion

        #region IXmlSerializable Members

        public void FromXml(XElement element)
        {
            // nothing to do
        }

        /// <summary>
        /// Returns null because the scale has no state of its own to write.
        /// </summary>
        public XElement ToXml(string elementName)
        {
            return null;
        }
        #endregion
    }

    #region Movement_OffsetSinSpeed
    /// <summary>
    /// Maps a lead percentage into the span between the two idle phases instead of the whole table.
    /// </summary>
    class SinCurveControlPointScale_OSSC : SinCurveControlPointScale<OffsetSinSpeedConstCurveSector>
    {
        /// <summary>
        /// Read on every conversion, so the mapping follows the current IdleIn and IdleOut.
        /// </summary>
        private OffsetSinSpeedConstCurveSector _target;

        public SinCurveControlPointScale_OSSC(OffsetSinSpeedConstCurveOutputGenerator tablePointGenerator,
            OffsetSinSpeedConstCurveSector target):
            base(tablePointGenerator)
        {
            _target = target;
        }

        public override void Convert(ref double x, ref double y)
        {
            // convert a percentage into x value
            double relevantPeriod = (100 - (_target.IdleIn + _target.IdleOut)) * _tablePointGenerator.MaxTablePointValue / 100.0;
            // Trace with IdleIn 10, IdleOut 20 and max 200: the active span is 70*200/100 = 140,
            // and a lead of 50 percent becomes 50*140/100 = 70.
            x = x * relevantPeriod / 100.0;
            // The idle-in offset (here 10*200/100 = 20) is added after scaling, giving 90. This
            // puts 0 percent at the end of idle-in and 100 percent at 160, where idle-out begins.
            double startPercent = _target.IdleIn * _tablePointGenerator.MaxTablePointValue / 100.0;
            x += startPercent;
        }

        public override void ConvertBack(ref double x, ref double y)
        {
            // convert back from x value into a percentage and set the value
            double startPercent = _target.IdleIn * _tablePointGenerator.MaxTablePointValue / 100.0;
            // Undoes Convert in reverse order: 90 minus 20 is 70, and 70*100/140 gives back 50.
            x = x - startPercent;
            double relevantPeriod = (100 - (_target.IdleIn + _target.IdleOut)) * _tablePointGenerator.MaxTablePointValue / 100.0;
            // If IdleIn and IdleOut add up to 100 the span is 0, and this division yields infinity
            // or NaN.
            x = x * 100.0 / relevantPeriod;
        }

        /// <summary>
        /// Keeps the same generator and target, again ignoring readOnly and flipped.
        /// </summary>
        public override Jalvador.ProfilesLib.Rendering.ICoordTransform Clone(bool readOnly, bool flipped)
        {
            return new SinCurveControlPointScale_OSSC(_tablePointGenerator as OffsetSinSpeedConstCurveOutputGenerator,
                _target);
        }
    }

    /// <summary>
    /// This class implements control point for leading edge of OffsetSinSpeedConstCurveSector
    /// </summary>
    class SinCurveControlPoint_LeadIn_OSSC : SinCurveControlPoint_LeadIn<OffsetSinSpeedConstCurveSector>
    {
        /// <summary>
        /// Swaps in the idle-aware scale, so X lands between the idle phases instead of across the
        /// whole table.
        /// </summary>
        public SinCurveControlPoint_LeadIn_OSSC(OffsetSinSpeedConstCurveSector target):
            base(new SinCurveControlPointScale_OSSC(target.OutputGenerator as OffsetSinSpeedConstCurveOutputGenerator,
                target), target)
        {
        }

        public override double RelativeX
        {
            get
            {
                // there is an offset and a scale applied on all the X values of the control points

                if (Target != null)
                {
                    double IdleIn = Target.IdleIn / 100.0;
                    // This local holds the right bound, where idle-out begins, not the idle-out
                    // length.
                    double IdleOut = 1.0 - Target.IdleOut / 100.0;
                    double Range = IdleOut - IdleIn;
                    // IdleIn 10 and IdleOut 20 give bounds 0.1 and 0.8, a range of 0.7, so LeadIn
                    // 50 gives 0.1 + 0.35 = 0.45, which matches X 90 of 200.
                    return IdleIn + Range * Target.LeadIn / 100.0;
                }
                return base.X;
            }
        }

        public override ProfilePoint Copy(Sector owner)
        {
            // Table length should be taken from the new belongs to
            SinCurveControlPoint_LeadIn_OSSC newPoint = new SinCurveControlPoint_LeadIn_OSSC(owner as OffsetSinSpeedConstCurveSector);
            // Writes owner's LeadIn through owner's idle-aware scale, so the table x is kept while
            // the percentage adapts to owner's idle phases.
            newPoint.X = this.X;
            newPoint.Set(this.Position, this.Speed, this.Acceleration);
            return newPoint;
        }
    }


    /// <summary>
    /// This class implements control point for trailing edge of OffsetSinSpeedConstCurveSector
    /// </summary>
    class SinCurveControlPoint_LeadOut_OSSC : SinCurveControlPoint_LeadOut<OffsetSinSpeedConstCurveSector>
    {
        public SinCurveControlPoint_LeadOut_OSSC(OffsetSinSpeedConstCurveSector target):
            base(new SinCurveControlPointScale_OSSC(target.OutputGenerator as OffsetSinSpeedConstCurveOutputGenerator,
                target), target)
        {
        }

        public override double RelativeX
        {
            get
            {
                // there is an offset and a scale applied on all the X values of the control points

                if (Target != null)
                {
                    double IdleIn = Target.IdleIn / 100.0;
                    double IdleOut = 1.0 - Target.IdleOut / 100.0;
                    double Range = IdleOut - IdleIn;
                    // Measured back from the right bound: LeadOut 20 with bounds 0.1 and 0.8 gives
                    // 0.8 - 0.7*0.2 = 0.66. This matches X, where 80 percent maps to 80*140/100 +
                    // 20 = 132 of 200.
                    return IdleOut - Range * Target.LeadOut / 100.0;
                }
                return base.X;
            }
        }

        public override ProfilePoint Copy(Sector owner)
        {
            // Table length should be taken from the new belongs to
            SinCurveControlPoint_LeadOut_OSSC newPoint = new SinCurveControlPoint_LeadOut_OSSC(owner as OffsetSinSpeedConstCurveSector);
            // Writes owner's LeadOut through owner's idle-aware scale, starting from this point's
            // table x.
            newPoint.X = this.X;
            newPoint.Set(this.Position, this.Speed, this.Acceleration);
            return newPoint;
        }
    }
    #endregion
}
