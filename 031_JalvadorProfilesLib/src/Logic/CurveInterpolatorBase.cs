/*
 * Holds one curve and turns it into sampled profile points that can be shown against a logical x
 * range. Update calls the subclass's Generate to refill the cached points and control points, then
 * raises change notifications. The subclass sets MinLogicalX and MaxLogicalX. Convert and
 * ConvertBack use that range to map between normalized x (0 to 1) and logical x. The editing hooks
 * are virtual and default to refusing or doing nothing. The nested ProfileHorizontalDimension
 * works out the horizontal extent for each movement type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Logic
{
    public abstract class CurveInterpolatorBase<T>
        : NotifyPropertyChangedBase, IInterpolator, ICoordTransform, IXmlSerializable
        where T : Curve
    {
        ///<summary>
        /// Definition of abstract methods.
        ///</summary>
        protected abstract void Generate(ref ProfilePoint[] points, ref IEnumerable<ProfileControlPoint> controlPoints);


        /// <summary>
        /// The curve this interpolator belongs to. Every public editing call passes it to the
        /// matching protected hook.
        /// </summary>
        protected T _sector;
        /// <summary>
        /// Stays null until the first Update, so Points returns null before then.
        /// </summary>
        private ProfilePoint[] _points;
        /// <summary>
        /// Starts empty rather than null, but Generate receives it by ref and may replace it with
        /// anything, including null.
        /// </summary>
        private IEnumerable<ProfileControlPoint> _controlPoints = Enumerable.Empty<ProfileControlPoint>();
        private double _minTablePointValue;
        private double _maxTablePointValue;
        /// <summary>
        /// Equals max minus min and is recomputed by both setters. It stays 0 until one of them
        /// runs.
        /// </summary>
        private double _tablePointScale;
        /// <summary>
        /// Set by either setter, so once only MaxLogicalX has been set, the minimum stays at its
        /// default of 0.
        /// </summary>
        private bool _scalesSet;

        protected CurveInterpolatorBase(T sector)
        {
            _sector = sector;
        }

        /// <summary>
        /// Generate writes straight into the cached fields through ref. The notifications follow it
        /// so that listeners read the new arrays. Their strings must match the Points and
        /// ControlPoints property names.
        /// </summary>
        public void Update()
        {
            Generate(ref _points, ref _controlPoints);

            NotifyPropertyChanged("Points");
            NotifyPropertyChanged("ControlPoints");
        }

        /// <summary>
        /// The default refuses insertion by returning null. Subclasses that support editing
        /// override this together with CanInsertControlPoint.
        /// </summary>
        protected virtual ProfileControlPoint InsertControlPoint(T sector, double x, double y, ProfilePointType pointType)
        {
            return null;
        }

        protected virtual ProfilePoint Interpolate(T sector, double x)
        {
            return null;
        }

        protected virtual IEnumerable<ProfileControlPoint> ReplaceControlPoints(T sector, IEnumerable<ImportPoint> points)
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

        ///<summary>
        /// Public members.
        ///</summary>
        public virtual IEnumerable<ProfilePoint> Points { get { return _points; } }
        public virtual IEnumerable<ProfileControlPoint> ControlPoints { get { return _controlPoints; } }
        public virtual bool CanInsertControlPoints { get { return false; } }
        public virtual bool CanInsertLine { get { return false; } }

        /// <returns>False if not permitted.</returns>
        public virtual bool CanInsertControlPoint(double x, double y, ProfilePointType pointType)
        {
            return CanInsertControlPoint(_sector, x, y, pointType);
        }

        /// <returns>Inserted ControlPoint</returns>
        public virtual ProfileControlPoint InsertControlPoint(double x, double y, ProfilePointType pointType)
        {
            return InsertControlPoint(_sector, x, y, pointType);
        }

        public virtual ProfilePoint Interpolate(double x)
        {
            return Interpolate(_sector, x);
        }

        public virtual IEnumerable<ProfileControlPoint> ReplaceControlPoints(IEnumerable<ImportPoint> points)
        {
            return ReplaceControlPoints(_sector, points);
        }

        public virtual void RemoveControlPoint(ProfileControlPoint controlPoint)
        {
            RemoveControlPoint(_sector, controlPoint);
        }

        // Coordinate transformation.

        #region ICoordTransform

        public void Convert(ref double x, ref double y)
        {
            // Don't care about y.
            x *= _tablePointScale;
            // Maps normalized x to logical x as x times the range width, plus the minimum. For
            // example, with min 2 and max 6, the scale is 4 and 0.5 becomes 4.
            x += _minTablePointValue;
        }

        /// <summary>
        /// The inverse of Convert: 4 with min 2 and max 6 gives back 0.5. When min equals max the
        /// scale is 0, and the double division yields infinity or NaN.
        /// </summary>
        public void ConvertBack(ref double x, ref double y)
        {
            // Don't care about y.
            x -= _minTablePointValue;
            x /= _tablePointScale;
        }

        /// <summary>
        /// Cloning is not offered. Every call throws with a localized message.
        /// </summary>
        public ICoordTransform Clone(bool readOnly, bool flipped)
        {
            throw new NotSupportedException(Localizable.StrCloningNotSupported);
        }

        #endregion ICoordTransform

        #region Xml

        /// <summary>
        /// XML reading does nothing, and ToXml below returns null, so no interpolator state is
        /// saved or restored.
        /// </summary>
        public void FromXml(XElement element)
        {
        }

        public XElement ToXml(string elementName)
        {
            return null;
        }

        #endregion Xml

        public double MaxLogicalX
        {
            get
            {
                // Before any setter has run, this asks the curve to update, which may reach a
                // setter. A failure is only logged; the current field is returned and the next
                // read tries again.
                if (!_scalesSet)
                    try {
                        _sector.UpdateCurve();
                    }
                    catch (Exception ex) {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }

                return _maxTablePointValue;
            }
            protected set {
                _maxTablePointValue = value;
                // The scale uses whichever minimum is stored now, so setting the minimum and
                // maximum in either order ends with the right width.
                _tablePointScale = _maxTablePointValue - _minTablePointValue;
                _scalesSet = true;
            }
        }

        public double MinLogicalX
        {
            get
            {
                if (!_scalesSet)
                    try {
                        _sector.UpdateCurve();
                    }
                    catch (Exception ex) {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }

                return _minTablePointValue;
            }
            protected set {
                _minTablePointValue = value;
                _tablePointScale = _maxTablePointValue - _minTablePointValue;
                _scalesSet = true;
            }
        }

        /// <summary>
        /// Works out one end of a curve's horizontal extent. It is chosen first by the movement's
        /// type and, for a None movement, also by the curve's output type.
        /// </summary>
        public class ProfileHorizontalDimension : IMovementOperator<double>
        {
            /// <summary>
            /// The constructor is protected, so callers go through FindMaxValue and FindMinValue,
            /// each of which builds a one-off instance for a single lookup.
            /// </summary>
            protected ProfileHorizontalDimension(Curve sector, bool findMinValue)
            {
                _sector = sector;
                _findMinValue = findMinValue;
            }

            public static double FindMaxValue(Curve sector, Movement move)
            {
                return move.ApplyOperator(new ProfileHorizontalDimension(sector, false));
            }

            public static double FindMinValue(Curve sector, Movement move)
            {
                return move.ApplyOperator(new ProfileHorizontalDimension(sector, true));
            }

            public virtual double ApplyOn(Movement_None move)
            {
                // For Position, Formulae and CamLink output, the curve's own logical range is
                // used. FlexLink output spans 0 to the link distance and needs the curve to be a
                // BaseSinCurve, or the cast throws. Any other output spans 0 to 1.
                if (_sector.OutputType == OutputType.Position || _sector.OutputType == OutputType.Formulae || _sector.OutputType == OutputType.CamLink)
                    return _findMinValue ? _sector.MinLogicalX : _sector.MaxLogicalX;
                else if (_sector.OutputType == OutputType.FlexLink)
                    return _findMinValue ? 0.0d : ((BaseSinCurve)_sector).LinkDistance;
                else
                    return _findMinValue ? 0.0d : 1.0d;
            }

            /// <summary>
            /// The CAM maximum is link distance divided by link speed, for example 100 / 20 = 5.
            /// The minimum is always 0.
            /// </summary>
            public virtual double ApplyOn(Movement_CAM move)
            {
                return _findMinValue ? 0.0d : move.LinkDistance / move.LinkSpeed;
            }

            /// <summary>
            /// The CAMBOX extent runs from 0 to the link distance.
            /// </summary>
            public virtual double ApplyOn(Movement_CAMBOX move)
            {
                return _findMinValue ? 0.0d : move.LinkDistance;
            }

            /// <summary>
            /// The three profile movements take 0 as the minimum and the curve's own MaxLogicalX as
            /// the maximum.
            /// </summary>
            public virtual double ApplyOn(Movement_AccelerationProfile move)
            {
                return _findMinValue ? 0.0d : _sector.MaxLogicalX;
            }

            public virtual double ApplyOn(Movement_VelocityProfile move)
            {
                return _findMinValue ? 0.0d : _sector.MaxLogicalX;
            }

            public virtual double ApplyOn(Movement_PositionProfile move)
            {
                return _findMinValue ? 0.0d : _sector.MaxLogicalX;
            }

            private Curve _sector;
            private bool _findMinValue;
        }
    }
}
