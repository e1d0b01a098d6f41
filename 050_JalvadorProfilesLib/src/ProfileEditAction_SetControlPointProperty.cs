/*
 * Undoable change of one control-point property, chosen by reflection, that keeps both the new and
 * the previous value. Do writes the new value into the point at the stored index, and Undo writes
 * the previous value back.
 */
using System;
using System.Reflection;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib {
    /// <summary>
    /// An undoable action that changes the value of the given property of a control point in a piece-wise curve
    /// </summary>
    public class ProfileEditAction_SetControlPointProperty<T> : IUndoableAction<Sector> {
        private int _pointIndex;
        private PropertyInfo _targetProperty;
        private T _previousValue;
        private T _value;

        public ProfileEditAction_SetControlPointProperty(int pointIndex, PropertyInfo targetProperty, T value, T previousValue) {
            // The property type must be exactly T, not just assignable from it, or construction
            // throws ArgumentException.
            if (targetProperty.PropertyType != typeof(T)) {
                throw new ArgumentException("T");
            }
            this._pointIndex = pointIndex;
            this._targetProperty = targetProperty;
            this._value = value;
            this._previousValue = previousValue;
        }

        public bool Do(Sector context) {
            PiecewiseCurveSector sector = context as PiecewiseCurveSector;
            if (sector == null) {
                throw new ArgumentException("context");
            }
            PiecewiseCurveSector.PiecewiseProfileControlPoint point = sector.ControlPoints[_pointIndex];
            _targetProperty.SetValue(point, _value, null);
            // After the set, the stored index is read again from the point's current position. A
            // later Undo or Do then still addresses this same point object if the change moved it
            // within ControlPoints.
            _pointIndex = sector.ControlPoints.IndexOf(point);
            return true;
        }

        public bool Undo(Sector context) {
            PiecewiseCurveSector sector = context as PiecewiseCurveSector;
            if (sector == null) {
                throw new ArgumentException("context");
            }
            PiecewiseCurveSector.PiecewiseProfileControlPoint point = sector.ControlPoints[_pointIndex];
            _targetProperty.SetValue(point, _previousValue, null);
            _pointIndex = sector.ControlPoints.IndexOf(point);
            return true;
        }
    }
}
