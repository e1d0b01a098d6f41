/*
 * Sets a property on the curve object itself through reflection, with Do and Undo writing the new
 * and the previous value.
 */
using System;
using System.Reflection;

using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Logic
{
    public class ProfileEditAction_SetProperty<T> : IUndoableAction<Curve>
    {
        private PropertyInfo _targetProperty;
        private T _previousValue;
        private T _value;

        public ProfileEditAction_SetProperty(PropertyInfo targetProperty, T value, T previousValue)
        {
            // The property's type must be exactly T, so a property whose type is a base type or
            // interface of T is refused with ArgumentException.
            if (targetProperty.PropertyType != typeof(T))
            {
                throw new ArgumentException("T");
            }
            _targetProperty = targetProperty;
            _value = value;
            _previousValue = previousValue;
        }

        public bool Do(Curve context)
        {
            // Does not compare the property's declaring type with the context, so reflection
            // raises its own exception if the curve passed in does not have this property.
            _targetProperty.SetValue(context, _value, null);
            return true;
        }

        public bool Undo(Curve context)
        {
            _targetProperty.SetValue(context, _previousValue, null);
            return true;
        }
    }
}
