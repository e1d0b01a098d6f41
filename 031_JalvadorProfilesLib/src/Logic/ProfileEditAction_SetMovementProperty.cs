/*
 * Sets a property on the curve's Move object through reflection, with Do and Undo writing the new
 * and the previous value.
 */
using System;
using System.Reflection;

using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Logic
{
    public class ProfileEditAction_SetMovementProperty<T> : IUndoableAction<Curve>
    {
        private PropertyInfo _targetProperty;
        private T _previousValue;
        private T _value;

        public ProfileEditAction_SetMovementProperty(PropertyInfo targetProperty, T value, T previousValue)
        {
            // The property's type must be exactly T; a property whose type is a base type or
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
            // Writes to the Move object that the curve holds at the time of the call, which may
            // not be the object it held when the action was made.
            _targetProperty.SetValue(context.Move, _value, null);
            return true;
        }

        public bool Undo(Curve context)
        {
            _targetProperty.SetValue(context.Move, _previousValue, null);
            return true;
        }
    }
}
