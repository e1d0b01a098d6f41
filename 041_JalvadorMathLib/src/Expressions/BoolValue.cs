/*
 * Stores one boolean result for the expression classes. TryParse fills it from text. The static
 * And, Or, Xor and Not methods write their answer into a result instance that the caller supplies,
 * instead of creating a new one. Each operation first checks that its inputs hold a valid value.
 * If one does not, the operation returns the shared NoValue.Instance and leaves result unchanged,
 * including its HasValidValue flag.
 */
using System;

namespace Jalvador.MathLib.Expressions
{
    public class BoolValue : IValue, IValueParser
    {
        private bool _value;

        /// <summary>
        /// The IValue view hands back the bool boxed as an object, while the public Value property
        /// stays strongly typed.
        /// </summary>
        object IValue.Value => this._value;
        public bool Value { get => this._value; set => this._value = value; }

        public bool HasValidValue { get; set; }

        /// <summary>
        /// On success this object itself becomes the result, so parsing changes and reuses the
        /// instance. On failure HasValidValue keeps whatever it held before.
        /// </summary>
        public bool TryParse(string value, out IValue result)
        {
            if (Boolean.TryParse(value, out var a))
            {
                this._value = a;
                this.HasValidValue = true;
                result = this;
                return true;
            }

            result = NoValue.Instance;
            return false;
        }

        public static string _Type { get; } = "boolean";
        public string Type
        {
            get => _Type;
        }

        /// <summary>
        /// On success the method returns the same result object it was given, so callers may ignore
        /// the return value and read result directly.
        /// </summary>
        public static IValue And(BoolValue left, BoolValue right, BoolValue result)
        {
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            result._value = left._value && right._value;
            result.HasValidValue = true;
            return result;
        }
        public static IValue Or(BoolValue left, BoolValue right, BoolValue result)
        {
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            result._value = left._value || right._value;
            result.HasValidValue = true;
            return result;
        }
        public static IValue Xor(BoolValue left, BoolValue right, BoolValue result)
        {
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            result._value = left._value ^ right._value;
            result.HasValidValue = true;
            return result;
        }
        public static IValue Not(BoolValue value, BoolValue result)
        {
            if (!value.HasValidValue)
            {
                return NoValue.Instance;
            }

            result._value = !value._value;
            result.HasValidValue = true;
            return result;
        }


        public override string ToString()
        {
            return this._value.ToString();
        }

    }
}
