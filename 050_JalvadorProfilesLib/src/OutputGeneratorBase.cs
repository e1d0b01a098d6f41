using System;
using System.ComponentModel;
using System.Collections.Generic;
using Jalvador.BaseLib;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using System.Diagnostics;
using Jalvador.ProfilesLib.Properties;
namespace Jalvador.ProfilesLib
{

    /// <summary>
    /// This base class encapsulates the gemeration of output for table points and the movement profile. 
    /// 
    /// It inherits ICoordTransform. To be used as a coordinate scale converter
    /// </summary>
    public abstract class OutputGeneratorBase<T> : NotifyPropertyChangedBase,
        IOutputGenerator, INotifyPropertyChanged, Jalvador.ProfilesLib.Rendering.ICoordTransform, IXmlSerializable, IControlPointManager
        where T : Sector
    {
        /// <summary>
        /// Results of the last Generate call; they stay null until Update runs at least once.
        /// </summary>
        private T _sector;
        private ProfilePoint[] _points;
        private double _minTablePointValue;
        private double _maxTablePointValue;
        private double _tablePointScale;
        private IEnumerable<ProfileControlPoint> _controlPoints;
        private Dictionary<OutputType, ICommandCodeOutput> _outputs;
        private bool _scalesSet = false;
        private bool _isUpdating = false;

        // types with which this sector can be generated
        private List<OutputType> _supportedOutputTypes = new List<OutputType>();

        /// <summary>
        /// This method is implemented by derived classes must fill the fields read by the properties below.
        /// </summary>
        /// <param name="sector">The sector that's going to be generated</param>
        /// <param name="points">The points in the profile</param>
        /// <param name="output">We output the same thing in case the sector doesn't support the target output type</param>
        protected abstract void Generate(T sector, ref ProfilePoint[] points,
            ref IEnumerable<ProfileControlPoint> controlPoints, ref Dictionary<OutputType, ICommandCodeOutput> output);

        protected OutputGeneratorBase(T sector, params OutputType[] supportedOutputTypes)
        {
            _sector = sector;

            foreach (OutputType type in supportedOutputTypes)
                _supportedOutputTypes.Add(type);
        }

        /// <summary>
        /// Performs sector generations and stores results in this objects properties
        /// </summary>
        public void Update()
        {
            // Reentrancy guard: generation may read MaxTablePointValue or MinTablePointValue,
            // whose getters call Update while scales are unset, and this stops the recursion.
            if (_isUpdating) return;

            try
            {
                _isUpdating = true;
                Generate(_sector, ref _points, ref _controlPoints, ref _outputs);
            }
            finally
            {
                _isUpdating = false;
            }

            // Notifications are raised after the guard is cleared, so listeners that read the
            // scales can trigger a fresh Update.
            NotifyPropertyChanged("Points");
            NotifyPropertyChanged("ControlPoints");
        }

        /// <summary>
        /// Inserts a control point into the sector. By default no control point is inserted.
        /// </summary>
        protected virtual ProfileControlPoint InsertControlPoint(T sector, double x, double y, ProfilePointType pointType)
        {
            return null;
        }

        protected virtual bool CanInsertControlPoint(T sector, double x, double y, ProfilePointType pointType)
        {
            return false;
        }

        protected virtual void RemoveControlPoint(T sector, ProfileControlPoint controlPoint)
        {
        }

        #region Properties (and their private members)
        /// <summary>
        /// Gets the points of the profile. This points are interconnected with line segments.
        /// </summary>
        public virtual IEnumerable<ProfilePoint> Points { get { return _points; } }

        /// <summary>
        /// Provides manipulation of the control points.
        /// </summary>
        public IControlPointManager ControlPointsManager { get { return this; } }

        /// <summary>
        /// Returns formated where the table points *must* be put into
        /// But only the type of the appropriate sector type
        /// </summary>
        public ICommandCodeOutput Output
        {
            get
            {
                if (_outputs != null)
                    try
                    {
                        // A sector whose output type was not produced by Generate yields null
                        // rather than an exception.
                        return _outputs[_sector.OutputType];
                    }
                    catch (KeyNotFoundException)
                    {
                        return null;
                    }
                else
                    return null;
            }
        }


        /// <summary>
        /// Provides the output types supported by the output generator
        /// </summary>
        public IEnumerable<OutputType> SupportedOutputTypes { get { return _supportedOutputTypes; } }

        /// <summary>
        /// Gets the contro points that could be manipulated by user (if enables)
        /// </summary>
        public virtual IEnumerable<ProfileControlPoint> ControlPoints { get { return _controlPoints; } }

        /// <summary>
        /// Gets whether this provides a way to be manipulated
        /// </summary>
        public virtual bool CanInsertControlPoints { get { return false; } }

        public virtual bool CanInsertControlPoint(double x, double y, ProfilePointType pointType)
        {
            // Only piecewise sectors are expected to allow control point insertion and removal.
            Debug.Assert(CanInsertControlPoints == (_sector is PiecewiseCurveSector));
            return CanInsertControlPoint(_sector, x, y, pointType);
        }

        public virtual ProfileControlPoint InsertControlPoint(double x, double y, ProfilePointType pointType)
        {
            Debug.Assert(CanInsertControlPoints == (_sector is PiecewiseCurveSector));
            return InsertControlPoint(_sector, x, y, pointType);
        }

        public virtual void RemoveControlPoint(ProfileControlPoint controlPoint)
        {
            Debug.Assert(CanInsertControlPoints == (_sector is PiecewiseCurveSector));
            RemoveControlPoint(_sector, controlPoint);
        }
        #endregion

        #region ICoordTransform
        /// <summary>
        /// Converts a relative x value into a table x value
        /// </summary>
        public void Convert(ref double x, ref double y)
        {
            // Relative 0..1 to table: with min 10 and max 50, 0.5 maps to 30. This reads the raw
            // fields, so it does not trigger Update when scales are unset.
            x = x * _tablePointScale;
            x = x + _minTablePointValue;
        }

        /// <summary>
        /// Converts a table x value back into a relative x value
        /// </summary>
        public void ConvertBack(ref double x, ref double y)
        {
            x = x - _minTablePointValue;
            // Divides by max - min; equal limits give infinity or NaN.
            x = x / _tablePointScale;
        }

        public Jalvador.ProfilesLib.Rendering.ICoordTransform Clone(bool readOnly, bool flipped)
        {
            throw new NotSupportedException(Localizable.StrCloningNotSupported);
        }

        #endregion

        #region IXmlSerializable
        /// <summary>
        /// Loads data from an xml object
        /// </summary>
        public void FromXml(XElement element)
        {
            //nothing to do
        }

        /// <summary>
        /// Saves data to an xml object
        /// </summary>
        public XElement ToXml(string elementName)
        {
            //nothing to do
            return null;
        }
        #endregion

        #region Scale Properties

        public double MaxTablePointValue
        {
            get
            {
                // the assumption is that we must not have the default calculated values (0-1) unless the default params are set
                // there are always some default params, so this should always work, but we need the try-catch
                // to avoid an infinite loop
                if (!_scalesSet)
                    try
                    {
                        Update();
                    }
                    catch (Exception exc)
                    {
                        Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                    }
                return _maxTablePointValue;
            }
            protected set
            {
                // Setting either limit recomputes the scale from both current fields, so while
                // only one is set the scale uses the other's old value.
                _maxTablePointValue = value;
                _tablePointScale = _maxTablePointValue - _minTablePointValue;
                _scalesSet = true;
            }
        }

        public double MinTablePointValue
        {
            get
            {
                // the assumption is that we must not have the default calculated values (0-1) unless the default params are set
                // there are always some default params, so this should always work, but we need the try-catch
                // to avoid an infinite loop
                if (!_scalesSet)
                    try
                    {
                        Update();
                    }
                    catch (Exception exc)
                    {
                        Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                    }
                return _minTablePointValue;
            }
            protected set
            {
                _minTablePointValue = value;
                _tablePointScale = _maxTablePointValue - _minTablePointValue;
                _scalesSet = true;
            }
        }
        #endregion


        #region ScaleImplementations

        /// <summary>
        /// Visitor over the movement type that picks the horizontal table range of a sector; it
        /// defaults to 0..1 when no branch sets it.
        /// </summary>
        public class ProfileHorizontalDimension : IMovementOperator
        {
            private Sector _sector;
            private double _minValue = 0.0,
                _maxValue = 1.0;

            protected ProfileHorizontalDimension(Sector sector)
            {
                _sector = sector;
            }

            /// <summary>
            /// Retrives the calculated maximum x value of the profile 
            /// </summary>
            public static double FindMaxValue(Sector sector, Movement move)
            {
                ProfileHorizontalDimension scale = new ProfileHorizontalDimension(sector);
                move.ApplyOperator(scale);
                return scale._maxValue;
            }

            /// <summary>
            /// Retrives the calculated minimum x value of the profile 
            /// </summary>
            public static double FindMinValue(Sector sector, Movement move)
            {
                ProfileHorizontalDimension scale = new ProfileHorizontalDimension(sector);
                move.ApplyOperator(scale);
                return scale._minValue;
            }

            public virtual void ApplyOn(Movement_None move)
            {
                // Table-like outputs use the table length, or the logical x range for piecewise
                // sectors.
                if (_sector.OutputType == OutputType.TableSegment
                    || _sector.OutputType == OutputType.Formulae || _sector.OutputType == OutputType.CamLink)
                {
                    if (_sector is PiecewiseCurveSector)
                    {
                        PiecewiseCurveSector s = _sector as PiecewiseCurveSector;
                        _minValue = s.MinLogicalX;
                        _maxValue = s.MaxLogicalX;
                    }
                    else
                    {
                        _minValue = 0;
                        _maxValue = _sector.TableLength;
                    }
                }
                else if (_sector.OutputType == OutputType.FlexLink)
                {
                    _minValue = 0;
                    // FlexLink assumes a BaseSinCurveSector; any other sector type makes the cast
                    // null and throws here.
                    _maxValue = (_sector as BaseSinCurveSector).LinkDistance;
                }
                else
                {
                    _minValue = 0;
                    _maxValue = 1;
                }
            }

            public virtual void ApplyOn(Movement_CAM move)
            {
                _minValue = 0;
                // CAM range is in time: link distance over link speed, e.g. 100 / 4 gives 25; a
                // zero speed gives infinity.
                _maxValue = move.LinkDistance / move.LinkSpeed;
            }

            public virtual void ApplyOn(Movement_CAMBOX move)
            {
                _minValue = 0;
                _maxValue = move.LinkDistance;
            }
        }
        #endregion
    }
}
