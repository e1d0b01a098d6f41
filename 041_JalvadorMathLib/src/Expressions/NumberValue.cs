/*
 * Holds a double result. TryParse fills it from text, and the static arithmetic methods write
 * their answers into a result instance that the caller supplies. Each arithmetic method first
 * clears the flag on result. It then returns NoValue.Instance if either operand is invalid, or
 * fills result and returns it. Because of this order, a failed operation always leaves result
 * marked invalid.
 */
using System;
using System.Globalization;

namespace Jalvador.MathLib.Expressions
{
    public class NumberValue : IValue, IValueParser
    {
        private double _value;

        object IValue.Value => this._value;
        public double Value { get => this._value; set => this._value = value; }

        public bool HasValidValue { get; set; }

        public bool TryParse(string value, out IValue result)
        {
            // Parsing uses the invariant culture with float style: "1.5e3" gives 1500, while "1,5"
            // fails whatever the current culture is.
            if (Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var a))
            {
                this._value = a;
                this.HasValidValue = true;
                result = this;
                return true;
            }

            // Unlike BoolValue, a failed parse clears the flag, so an earlier value is no longer
            // treated as valid.
            this.HasValidValue = false;
            result = NoValue.Instance;
            return false;
        }

        public static string _Type { get; } = "double";
        public string Type
        {
            get => _Type;
        }

        public static IValue Add(NumberValue left, NumberValue right, NumberValue result)
        {
            // The flag is cleared before the operand check, so an early NoValue return cannot
            // leave an old result looking valid.
            result.HasValidValue = false;
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            result._value = left._value + right._value;
            result.HasValidValue = true;
            return result;
        }

        public static IValue Sub(NumberValue left, NumberValue right, NumberValue result)
        {
            result.HasValidValue = false;
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            result._value = left._value - right._value;
            result.HasValidValue = true;
            return result;
        }

        public static IValue Mult(NumberValue left, NumberValue right, NumberValue result)
        {
            result.HasValidValue = false;
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            result._value = left._value * right._value;
            result.HasValidValue = true;
            return result;
        }

        public static IValue Div(NumberValue left, NumberValue right, NumberValue result)
        {
            result.HasValidValue = false;
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            // Division follows IEEE rules and still marks the result valid: 1/0 gives positive
            // infinity and 0/0 gives NaN.
            result._value = left._value / right._value;
            result.HasValidValue = true;
            return result;
        }

        public static IValue Mod(NumberValue left, NumberValue right, NumberValue result)
        {
            result.HasValidValue = false;
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            var mod = 0;
            if ((Int32)right._value == 0)
            {
                // A divisor that truncates to zero gives NaN, as double modulo would.
                result._value = Double.NaN;
                result.HasValidValue = true;
                return result;
            }

            // Both operands are truncated to Int32 before the remainder is taken, and its sign
            // follows the dividend. For example, 7.9 % 2.5 becomes 7 % 2 = 1, and -7 % 3 = -1.
            Math.DivRem((Int32)left._value, (Int32)right._value, out mod);
            result._value = mod;
            result.HasValidValue = true;
            return result;
        }

        public static IValue Pow(NumberValue left, NumberValue right, NumberValue result)
        {
            result.HasValidValue = false;
            if (!left.HasValidValue || !right.HasValidValue)
            {
                return NoValue.Instance;
            }

            // Math.Pow gives NaN for a negative base with a fractional exponent, for example
            // (-8)^(1/3), and that NaN is still marked valid.
            result._value = Math.Pow(left._value, right._value);
            result.HasValidValue = true;
            return result;
        }

        public override string ToString()
        {
            // Formats with the current culture, whereas TryParse reads with the invariant culture.
            return this._value.ToString();
        }

    }
}
